/*
 * Custom-painted checkbox that picks one of eight caller-supplied bitmaps from its enabled,
 * pressed, hover and checked state, and draws its text to the right of that image. The mouse
 * overrides flip two private flags and invalidate, and OnPaint reads those flags back through
 * CurrentImage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OdinRepair.Common.Controls
{
    /// <summary>
    /// Image check box: draws the image for its state (checked or not; disabled, pressed, hovered
    /// or normal), then its text beside it.
    /// </summary>
    public class CSTCheckBox : CheckBox
    {
        private bool hover;
        private bool pressed;

        /// <summary>
        /// Joining the designer's container gets the box disposed with the form; UserPaint hands
        /// all drawing to OnPaint, and double buffering with AllPaintingInWmPaint keeps image swaps
        /// from flickering.
        /// </summary>
        public CSTCheckBox(IContainer container)
        {
            container.Add(this);
            SetStyle(ControlStyles.UserPaint |
            ControlStyles.SupportsTransparentBackColor |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Any of these may stay null; that state then draws no image, and the text starts at the
        /// left edge.
        /// </summary>
        public Bitmap ImageNormalChecked { get; set; }
        public Bitmap ImageNormalNoChecked { get; set; }
        public Bitmap ImageHoverChecked { get; set; }
        public Bitmap ImageHoverNoChecked { get; set; }
        public Bitmap ImageClickChecked { get; set; }
        public Bitmap ImageClickNoChecked { get; set; }
        public Bitmap ImageDisableChecked { get; set; }
        public Bitmap ImageDisableNoChecked { get; set; }

        //当前状态的图片
        private Bitmap CurrentImage
        {
            // Priority is disabled, then pressed, then hover: a box that is pressed under the
            // mouse shows the click image, and a disabled box ignores both flags.
            get
            {
                if (!Enabled)
                    return Checked ? ImageDisableChecked : ImageDisableNoChecked;
                if (pressed)
                    return Checked ? ImageClickChecked : ImageClickNoChecked;
                if (hover)
                    return Checked ? ImageHoverChecked : ImageHoverNoChecked;
                return Checked ? ImageNormalChecked : ImageNormalNoChecked;
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Each mouse handler sets its flag before Invalidate so the queued repaint sees the
            // new state, then calls base so the CheckBox logic and events still run.
            hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            hover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            pressed = true;
            Invalidate();
            base.OnMouseDown(mevent);
        }
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            pressed = false;
            Invalidate();
            base.OnMouseUp(mevent);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            pevent.Graphics.Clear(BackColor);
            int textLeft = 0;
            Bitmap image = CurrentImage;
            if (image != null)
            {
                // The image keeps its own size and is centred vertically: Height 24 with a
                // 16-pixel image draws at y = 4.
                pevent.Graphics.DrawImage(image, 0, (Height - image.Height) / 2, image.Width, image.Height);
                textLeft = image.Width;
            }
            // The text gets the rest of the width, left aligned and vertically centred; disabled
            // text is drawn in the system grey instead of ForeColor.
            Rectangle textRect = new Rectangle(textLeft, 0, Width - textLeft, Height);
            TextRenderer.DrawText(pevent.Graphics, Text, Font, textRect, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }
    }
}
