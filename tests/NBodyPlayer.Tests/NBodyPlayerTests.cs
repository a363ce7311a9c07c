/*
 * Drives NBodyPlayerForm and the program's Main through real WinForms windows. Each result is
 * checked by rendering the form to a bitmap and sampling pixels. Each test gets its own temporary
 * folder of plot files, which Dispose removes. DiscsAt reads whether a dark disc covers each fixed
 * viewport place, and WaitForDiscs pumps messages until that pattern appears, so frame changes are
 * seen from outside the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace NBodyPlayer.Tests
{
    public class NBodyPlayerTests : IDisposable
    {
        // Places in the viewport: NBody_2's body, NBody_10's body, the bad line's, NBody_x.txt's and other.txt's.
        private static readonly PointF[] places = new PointF[]
        {
            new PointF(-100, 0), new PointF(0, 0), new PointF(100, 0), new PointF(0, 100), new PointF(0, -100)
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder; Dispose
        /// deletes it recursively.
        /// </summary>
        private string folder;

        public NBodyPlayerTests()
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PlaysNumberedPlotFilesInOrderAndLoops()
        {
            // NBody_2's second line has four fields, and its spot (place 2) is expected to stay
            // empty. NBody_x and other.txt should never show, and 2 must play before 10, so the
            // order is numeric rather than by name.
            File.WriteAllText(Path.Combine(folder, "NBody_2.txt"), "20.5,-100.5,0\n20,100,0,5\n");
            File.WriteAllText(Path.Combine(folder, "NBody_10.txt"), "20,0,0\n");
            File.WriteAllText(Path.Combine(folder, "NBody_x.txt"), "20,0,100\n");
            File.WriteAllText(Path.Combine(folder, "other.txt"), "20,0,-100\n");

            // Plot files write decimals with a point, whatever the user's culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE a comma is the decimal mark, so this checks that plot values such as
            // 20.5 are parsed independently of the user's culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (NBodyPlayerForm form = new NBodyPlayerForm(400, 300, 200, folder))
                {
                    form.Show();
                    Assert.Equal("10000", DiscsAt(form));
                    Assert.True(WaitForDiscs(form, "01000"), "the second frame never showed");
                    // This check only passes if playback wraps from the last file back to the
                    // first.
                    Assert.True(WaitForDiscs(form, "10000"), "the first frame never came back");
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ShowsNoDataForAFolderWithoutPlotFiles()
        {
            using (NBodyPlayerForm form = new NBodyPlayerForm(400, 300, 200, folder))
            {
                form.Show();
                using (Bitmap bitmap = Draw(form))
                {
                    bool redText = false;
                    // Scans the top-left 150 by 40 pixels for any strongly red pixel, taken as the
                    // no-data message.
                    for (int x = 0; x < 150; x++)
                    {
                        for (int y = 0; y < 40; y++)
                        {
                            Color pixel = bitmap.GetPixel(x, y);
                            redText |= pixel.R > 150 && pixel.G < 100 && pixel.B < 100;
                        }
                    }

                    Assert.True(redText, "no red text near the top left");
                }

                Assert.Equal("00000", DiscsAt(form));
            }
        }

        /// <summary>
        /// Each row gives whether the player should open, then the raw arguments, with {folder}
        /// replaced by the test folder. The rows cover too few arguments, a non-numeric width,
        /// height or interval, a zero interval and a missing folder.
        /// </summary>
        [Theory]
        [InlineData(false, "400", "300", "100")]
        [InlineData(false, "wide", "300", "100", "{folder}")]
        [InlineData(false, "400", "high", "100", "{folder}")]
        [InlineData(false, "400", "300", "often", "{folder}")]
        [InlineData(false, "400", "300", "0", "{folder}")]
        [InlineData(false, "400", "300", "100", "{folder}/missing")]
        [InlineData(true, "400", "300", "100", "{folder}")]
        public void MainChecksArgumentsBeforeOpeningThePlayer(bool opensPlayer, params string[] arguments)
        {
            arguments = arguments.Select((x) => x.Replace("{folder}", folder)).ToArray();
            MethodInfo main = typeof(NBodyPlayerForm).Assembly.GetType("NBodyPlayer.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            List<Type> opened = new List<Type>();

            // A WinForms timer ticks only while Main pumps messages. Every 300 ms it records and
            // closes all open forms so that Main can return. NotEmpty requires rejected arguments
            // to open some window too.
            using (Timer closer = new Timer())
            {
                closer.Interval = 300;
                closer.Tick += (sender, eventArgs) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        opened.Add(form.GetType());
                        form.Close();
                    }
                };
                closer.Start();
                main.Invoke(null, new object[] { arguments });
            }

            Assert.NotEmpty(opened);
            Assert.Equal(opensPlayer, opened.Contains(typeof(NBodyPlayerForm)));
        }

        private static bool WaitForDiscs(NBodyPlayerForm form, string expected)
        {
            // Busy-waits for up to 10 seconds; DoEvents lets the form's own timer tick and repaint
            // between checks.
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < deadline)
            {
                Application.DoEvents();
                if (DiscsAt(form) == expected)
                    return true;
            }

            return false;
        }

        // One character a place: 1 where a disc covers it, 0 where it doesn't.
        private static string DiscsAt(NBodyPlayerForm form)
        {
            Size client = form.ClientSize;
            // The 400 by 300 viewport is scaled uniformly and centred. For example, an 800 by 450
            // client gives a scale of min(2, 1.5) = 1.5, so place (-100, 0) samples pixel (250,
            // 225).
            float scale = Math.Min(client.Width / 400f, client.Height / 300f);
            using (Bitmap bitmap = Draw(form))
            {
                // A brightness below 0.25 counts as a disc.
                return string.Concat(places.Select((place) => bitmap.GetPixel(
                    (int)(client.Width / 2 + place.X * scale), (int)(client.Height / 2 + place.Y * scale))
                    .GetBrightness() < 0.25f ? "1" : "0"));
            }
        }

        private static Bitmap Draw(Form form)
        {
            // The caller owns the bitmap and must dispose it.
            Bitmap bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
            form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.ClientSize));
            return bitmap;
        }
    }
}
