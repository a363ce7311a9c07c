/*
 * Entry point that checks four command-line arguments and opens the player window only if all of
 * them pass. ProcessArguments fills the static fields and sets argumentsValid last, so Main can
 * rely on every field being set when the flag is true. Each failed check reports its problem in a
 * message box and returns, leaving the flag false, and the program then exits without a window.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NBodyPlayer
{
    static class Program
    {
        /// <summary>
        /// Stays false unless every check in ProcessArguments passes.
        /// </summary>
        private static bool argumentsValid;
        private static int viewWidth;
        private static int viewHeight;
        private static int frameInterval;
        private static string sourceDirectory;

        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] arguments)
        {
            ProcessArguments(arguments);
            if (!argumentsValid)
                return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new NBodyPlayerForm(viewWidth, viewHeight, frameInterval, sourceDirectory));
        }

        private static void ProcessArguments(string[] arguments)
        {
            // Reset first so that any early return below reports failure.
            argumentsValid = false;

            if (arguments.Length != 4)
            {
                ShowUsage();
                return;
            }

            if (!int.TryParse(arguments[0], out viewWidth))
            {
                ShowMessage("Invalid viewport width");
                return;
            }

            if (!int.TryParse(arguments[1], out viewHeight))
            {
                ShowMessage("Invalid viewport height");
                return;
            }

            if (!int.TryParse(arguments[2], out frameInterval))
            {
                ShowMessage("Invalid frame interval");
                return;
            }

            // Zero and negative values are rejected because the interval becomes the timer's
            // interval in milliseconds, which must be positive.
            if (frameInterval < 1)
            {
                ShowMessage("Frame interval must be a value strictly greater than 0");
                return;
            }

            try
            {
                // Resolves a relative path against the current directory; a malformed path throws
                // and is reported as invalid rather than ending the program.
                sourceDirectory = Path.GetFullPath(arguments[3]);
            }
            catch (Exception)
            {
                ShowMessage("Invalid path");
                return;
            }

            // A missing path, or one naming a file, is reported here rather than when the form
            // lists the directory.
            if (!Directory.Exists(sourceDirectory))
            {
                ShowMessage("Specified path is not a directory");
                return;
            }

            argumentsValid = true;
        }

        private static void ShowMessage(string message)
        {
            MessageBox.Show(message, "NBody Problem Player");
        }

        private static void ShowUsage()
        {
            // The usage text lists the arguments in the order ProcessArguments reads them.
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("Usage:");
            messageBuilder.AppendLine("NBodyPlayer [view-width] [view-height] [frame-interval] [source-directory]");
            messageBuilder.AppendLine("[view-width]\t- viewport width centred around the origin");
            messageBuilder.AppendLine("[view-height]\t- viewport height centred around the origin");
            messageBuilder.AppendLine("[frame-interval]\t- frame interval in milliseconds");
            messageBuilder.AppendLine("[source-directory]\t- directory containing plot files");
            ShowMessage(messageBuilder.ToString());
        }
    }
}
