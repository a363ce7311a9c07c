/*
 * Plays back an n-body simulation as a looping animation in a window. At construction, every
 * matching plot file in the source directory is parsed into a Frame, and the frames are ordered by
 * the number in each file's name. Once the form loads, a timer steps frameIndex forward every
 * frameInterval milliseconds and invalidates the form. Each repaint then draws only the current
 * frame, scaled so the requested viewport fits the client area, with the world origin at its
 * centre.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NBodyPlayer
{
    public class NBodyPlayerForm : Form
    {
        /// <summary>
        /// Size in world units of the region that must fit on screen; it is used only to derive
        /// scaleFactor.
        /// </summary>
        private int viewWidth;
        private int viewHeight;

        private int frameInterval;
        private string sourceDirectory;
        private List<Frame> frames;
        private int frameIndex;
        /// <summary>
        /// Pixels per world unit, recomputed on every paint so that resizing the window rescales
        /// the drawing.
        /// </summary>
        private float scaleFactor;

        private IContainer components;
        private Timer animationTimer;

        public NBodyPlayerForm(int viewWidth, int viewHeight, int frameInterval, string sourceDirectory)
        {
            this.viewWidth = viewWidth;
            this.viewHeight = viewHeight;
            this.frameInterval = frameInterval;
            this.sourceDirectory = sourceDirectory;
            frames = new List<Frame>();
            frameIndex = 0;
            // Frames are read synchronously before the window exists, so OnLoad already knows
            // whether there is anything to animate.
            LoadFrames();

            InitializeComponent();
        }

        private void LoadFrames()
        {
            char[] fieldDelimiter = new char[] { ',' };
            string[] filenames = Directory.GetFiles(sourceDirectory, "NBody*.txt");
            // Files are sorted by their parsed number rather than by name, so NBody_2.txt plays
            // before NBody_10.txt; GetFilenameIndex can use int.Parse because only names accepted
            // by IsValidFilename reach it.
            IEnumerable<string> sourceFiles = filenames.Where((x) => IsValidFilename(x))
                .OrderBy((x) => GetFilenameIndex(x));

            float mass;
            float xPosition;
            float yPosition;
            foreach (string sourceFile in sourceFiles)
            {
                Frame frame = new Frame();
                string[] lines = File.ReadAllLines(sourceFile);
                foreach (string line in lines)
                {
                    string[] fields = line.Split(fieldDelimiter);
                    // A line is skipped unless it has exactly three comma-separated fields (mass,
                    // x, y) that all parse as floats; the invariant culture makes '.' the decimal
                    // separator whatever the machine's locale.
                    if (fields.Length != 3)
                        continue;

                    if (!float.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out mass))
                        continue;

                    if (!float.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out xPosition))
                        continue;

                    if (!float.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out yPosition))
                        continue;

                    Body body = new Body(mass, new PointF(xPosition, yPosition));
                    frame.Add(body);
                }

                // Every accepted file yields a frame, even when none of its lines parsed, so frame
                // numbers stay aligned with file order.
                frames.Add(frame);
            }
        }

        /// <summary>
        /// Case-insensitive check that the name has the form nbody_&lt;integer&gt;.txt; for
        /// example, NBody_12.txt leaves "12" after the six-character prefix and four-character
        /// extension are removed.
        /// </summary>
        private bool IsValidFilename(string filename)
        {
            filename = Path.GetFileName(filename).ToLower();
            if (!filename.StartsWith("nbody_"))
                return false;

            if (!filename.EndsWith(".txt"))
                return false;

            string numberText = filename.Remove(0, 6);
            numberText = numberText.Remove(numberText.Length - 4, 4);
            int number = 0;
            return int.TryParse(numberText, out number);
        }

        private int GetFilenameIndex(string filename)
        {
            filename = Path.GetFileName(filename).ToLower();
            // Does the same stripping as IsValidFilename in one expression: after Remove(0, 6) the
            // string is six characters shorter, so the extension starts at Length - 10.
            return int.Parse(filename.Remove(0, 6).Remove(filename.Length - 10, 4));
        }

        private void UpdateScaleFactor()
        {
            // Taking the smaller ratio keeps the whole viewport visible; for example, a 784x561
            // client with a 200x100 view gives 3.92 and 5.61, so 3.92 pixels per unit.
            float widthScale = (float)ClientSize.Width / viewWidth;
            float heightScale = (float)ClientSize.Height / viewHeight;

            scaleFactor = Math.Min(widthScale, heightScale);
        }

        private void OnLoad(object sender, EventArgs eventArgs)
        {
            // The timer is started only when frames exist, which keeps the modulo in OnTick from
            // dividing by zero.
            if (frames.Count > 0)
            {
                animationTimer.Interval = frameInterval;
                animationTimer.Enabled = true;
            }
        }

        private void OnTick(object sender, EventArgs eventArgs)
        {
            // Wraps back to frame 0 after the last frame so playback loops.
            frameIndex = (frameIndex + 1) % frames.Count;
            Invalidate();
        }

        private void OnPaint(object sender, PaintEventArgs paintEventArgs)
        {
            UpdateScaleFactor();

            Graphics graphics = paintEventArgs.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            if (frames.Count == 0)
            {
                graphics.DrawString("No data to render!", Font, Brushes.Red, Font.Height, Font.Height);
                return;
            }
            else
            {
                graphics.DrawString("Frame = " + frameIndex, Font, Brushes.Black, Font.Height, Font.Height);
                // Elapsed time assumes frames are evenly spaced by frameInterval; for example,
                // frame 25 at 40 ms shows 1000ms.
                graphics.DrawString("Time  = " + (frameIndex * frameInterval) + "ms", Font, Brushes.Black, Font.Height, Font.Height * 2);
            }

            // World (0, 0) maps to the client centre, and world y grows downwards, as screen y
            // does.
            int originX = ClientSize.Width / 2;
            int originY = ClientSize.Height / 2;

            Frame frame = frames[frameIndex];
            foreach (Body body in frame)
            {
                float x = body.Position.X * scaleFactor + originX;
                float y = body.Position.Y * scaleFactor + originY;
                // Mass is used directly as the diameter in pixels and is not multiplied by
                // scaleFactor, so a body's drawn size does not change when the window is resized.
                float diameter = body.Mass;
                float half = diameter * 0.5f;

                // The ellipse is offset by half its size so it is centred on the body's position.
                graphics.FillEllipse(Brushes.Black, x - half, y - half, diameter, diameter);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the animation timer created in InitializeComponent, so disposing it
            // releases the timer along with the form.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the timer inside components and wires up Tick, Load and Paint; double buffering
        /// keeps the repaint on each tick from flickering.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.animationTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // animationTimer
            // 
            this.animationTimer.Tick += new System.EventHandler(this.OnTick);
            // 
            // NBodyPlayerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.DoubleBuffered = true;
            this.Name = "NBodyPlayerForm";
            this.Text = "NBody Problem Player";
            this.Load += new System.EventHandler(this.OnLoad);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.ResumeLayout(false);
        }
    }
}
