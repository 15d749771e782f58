/*
 * Draws a ring of spokes whose fade turns around the circle: a Windows Forms timer moves the
 * current spoke index every 100 ms and repaints, and OnPaint sets each spoke's alpha from how far
 * it lies behind that index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garlebex.Share.Controls
{
    public class SpinnerControl : UserControl
    {
        /// <summary>
        /// Spoke count; spoke i sits at angle i * 2π / lines.
        /// </summary>
        int lines = 8;
        int current = 0;
        Timer timer;
        public SpinnerControl()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }
        public int Lines
        {
            get
            {
                return lines;
            }
            set
            {
                lines = value;
            }
        }
        /// <summary>
        /// Each call replaces the previous timer with a new one and starts it. With 8 lines, a full
        /// turn takes 800 ms.
        /// </summary>
        public void Start()
        {
            if (timer != null)
                timer.Dispose();
            timer = new Timer();
            timer.Interval = 100;
            timer.Tick += timer_Tick;
            timer.Start();
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // Also resets at once if Lines was lowered below the current index.
            if (current >= lines - 1)
            {
                current = 0;
            }
            else
            {
                current++;
            }

            Invalidate();
        }

        public void Stop()
        {
            // The timer and index are kept, so Start resumes from the same spoke.
            if (timer != null)
            {
                timer.Stop();
            }
        }
       
        protected override void OnPaint(PaintEventArgs e)
        {
            double centerX = this.Width / 2;
            double centerY = this.Height / 2;
            double radius = Math.Min(this.Width / 2, this.Height / 2) - 5;
            double halfLines = (double)lines / 2;
            for (int i = 0; i < lines; ++i)
            {
                // Spokes run from 0.3 * radius to radius out from the center: a 50-pixel square
                // gives radius 20 and spokes from 6 to 20.
                double alphaLine = 0.7 * radius;
                // With 8 lines and current 3, spoke 3 gets alpha 0, spoke 2 gets 7/8 (223) and
                // spoke 4 gets 1/8 (31).
                double alpha = (double)((i + lines - current) % lines) / lines;
                Color color = Color.FromArgb((int)(alpha * 255), 0, 0, 0);
                Pen pen = new Pen(color);
                pen.Width = 2;
                PointF lineStart = new PointF((float)(centerX + (radius - alphaLine) * Math.Cos(i * Math.PI / halfLines)),
                                          (float)(centerY + (radius - alphaLine) * Math.Sin(i * Math.PI / halfLines)));

                PointF lineEnd = new PointF((float)(centerX + radius * Math.Cos(i * Math.PI / halfLines)),
                                        (float)(centerY + radius * Math.Sin(i * Math.PI / halfLines)));

                e.Graphics.DrawLine(pen, lineStart, lineEnd);
                pen.Dispose();
            }

            base.OnPaint(e);
        }
    }
}
