// Stand-in for the outside ColorProgressBar control (no registry serves it): only the members
// that the two programs' designers set. It paints the filled share of the bar for Value in
// BarColor, and a border; the linear brush colours are only kept.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ColorProgressBar
{
    public class ColorProgressBar : Control
    {
        public enum FillStyles { Solid }

        private int minimum = 0;
        private int maximum = 100;
        private int value = 0;

        public ColorProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Color BarColor { get; set; } = Color.Green;
        public Color BorderColor { get; set; } = Color.Black;
        public FillStyles FillStyle { get; set; } = FillStyles.Solid;
        public Color LinearBrushColorHight { get; set; } = Color.White;
        public Color LinearBrushColorLower { get; set; } = Color.Gray;
        public int Step { get; set; } = 10;

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        /// <summary>Kept within Minimum..Maximum.</summary>
        public int Value
        {
            get { return value; }
            set { this.value = Math.Max(minimum, Math.Min(maximum, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            int range = maximum - minimum;
            int width = range > 0 ? (int)((long)(Width - 2) * (value - minimum) / range) : 0;
            if (width > 0)
            {
                using (Brush b = new SolidBrush(BarColor))
                    e.Graphics.FillRectangle(b, 1, 1, width, Height - 2);
            }
            using (Pen p = new Pen(BorderColor))
                e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
    }
}
