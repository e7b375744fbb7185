/*
 * Button that paints itself from state images instead of the standard look. Mouse enter, leave,
 * down and up choose which of four bitmaps is current. Each paint first draws a cached,
 * client-sized background frame for the enabled or disabled state. It then copies this button's
 * text, font, layout, size and current image onto a hidden flat Button and has that button paint
 * into the same graphics. When disabled, the text colour is blended toward the stored BackColor
 * and the image is replaced by a gray copy. Frames are rebuilt when size or BackColor changes, but
 * only once a window handle exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace OdinManualPatch.Controls
{
    public class CSTButton : Button
    {
        //button state
        private const int FRAME_DISABLED = 0;
        private const int FRAME_PRESSED = 1;
        private const int FRAME_NORMAL = 2;
        private const int FRAME_HOVER = 3;

        //button parameter
        private Control parentCtrl;
        private List<Image> frames;
        private List<Bitmap> buttonImages = new List<Bitmap>(4);
        public Bitmap imgNormal;
        public Bitmap imgClicked;
        public Bitmap imgHover;
        public Bitmap imgDisabled;
        private int frame;
        private Bitmap currentImage;        //当前图片
        private Color backColor;            //控件背景颜色
        private Button imageButton;         //图片效果
        private Bitmap grayImage;           //disabled copy of currentImage, replaced on each paint
        private System.ComponentModel.IContainer components;

        public CSTButton()
        {
            InitializeComponent();
            // base.BackColor is made transparent so the parent shows through, while the hiding
            // BackColor property below keeps its own colour for blending disabled text. Setting
            // Black runs that setter, because the field starts as Color.Empty.
            base.BackColor = Color.Transparent;
            BackColor = Color.Black;
            SetStyle(ControlStyles.UserPaint |
            ControlStyles.ResizeRedraw |
            ControlStyles.SupportsTransparentBackColor |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Opaque, false);
        }
        #region internal
        /// <summary>
        /// 获取或设置按钮控件的背景颜色。
        /// </summary>
        [DefaultValue(typeof(System.Drawing.Color), "Black")]
        public virtual Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                // Only a real change rebuilds the frames and raises BackColorChanged, and the
                // value is never passed on to base.BackColor.
                if (!backColor.Equals(value))
                {
                    backColor = value;
                    this.UseVisualStyleBackColor = false;
                    CreateFrames();
                    this.OnBackColorChanged(EventArgs.Empty);
                }
            }
        }
        //当前按钮状态，0是禁用状态，1是点击状态，2为normal，3是hover状态
        public int Frame
        {
            get { return frame; }
            set { frame = value; }
        }

        public Bitmap ButtonImageNormal
        {
            get 
            {
                return imgNormal;
            }
            set
            {
                imgNormal = value;
                // Setting the normal image also makes it current, so it shows before any mouse
                // event, while the other image setters leave currentImage alone.
                currentImage = imgNormal;
            }
        }
        public Bitmap ButtonImageHover
        {
            get 
            {
                return imgHover;
            }
            set
            {
                imgHover = value;
            }
        }
        public Bitmap ButtonImageClick
        {
            get
            {
                return imgClicked;
            }
            set
            {
                imgClicked = value;
            }
        }
        public Bitmap ButtonImageDisable
        {
            get 
            {
                return imgDisabled;
            }
            set
            {
                imgDisabled = value;
            }
        }

        //改变按钮状态
        void ChangeButtonState(int iState)
        {
            // An unknown state value matches no case and leaves currentImage unchanged.
            switch (iState)
            {
                case FRAME_NORMAL:
                    {
                        if (currentImage != imgNormal)
                        {
                            currentImage = imgNormal;
                        }
                    }
                    break;
                case FRAME_HOVER:
                    {
                        if (currentImage != imgHover)
                        {
                            currentImage = imgHover;
                        }
                    }
                    break;
                case FRAME_PRESSED:
                    {
                        if (currentImage != imgClicked)
                        {
                            currentImage = imgClicked;
                        }
                    }
                    break;
                case FRAME_DISABLED:
                    {
                        if (currentImage != imgDisabled)
                        {
                            currentImage = imgDisabled;
                        }
                    }
                    break;
            }
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            // Frames are sized to ClientRectangle, so a resize rebuilds them before base raises
            // SizeChanged.
            CreateFrames();
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // The background frame goes down first and the hidden button's painting lands on top.
            // base.OnPaint is not called, so none of the standard Button drawing happens.
            DrawButtonBackgroundFromBuffer(pevent.Graphics);
            DrawForegroundFromButton(pevent);
        }
        protected override void OnClick(EventArgs e)
        {
            Frame = FRAME_PRESSED;
            base.OnClick(e);
        }
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
        }
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            ChangeButtonState(FRAME_HOVER);
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            ChangeButtonState(FRAME_NORMAL);
            base.OnMouseLeave(e);
        }
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            ChangeButtonState(FRAME_PRESSED);
            base.OnMouseDown(mevent);
        }
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // Releasing the mouse goes back to the hover image because the pointer is still over
            // the button, and only leaving switches to normal.
            ChangeButtonState(FRAME_HOVER);
            base.OnMouseUp(mevent);
        }

        private void DrawButtonBackgroundFromBuffer(Graphics g)
        {
            int frameIndex;
            // The background depends only on Enabled: disabled uses frame 0 and everything else
            // uses frame 2. The frames are built alike, so hover and pressed differ only through
            // the current image.
            if (!Enabled)
            {
                frameIndex = FRAME_DISABLED;
            }
            else
            {

                frameIndex = FRAME_NORMAL;
            }
            // Frames are missing when CreateFrames ran before a handle existed, for example from
            // the constructor's BackColor set, so the first paint builds them.
            if (frames == null || frames.Count == 0)
            {
                CreateFrames();
            }
            g.DrawImage(frames[frameIndex], System.Drawing.Point.Empty);
        }
        private void CreateFrames()
        {
            // Without a handle nothing is built and the paint path retries later. Otherwise the
            // old images are disposed before three new ones are added, so frames holds exactly
            // three after a rebuild.
            if (!IsHandleCreated) return;
            DestroyFrames();
            if (frames == null)
            {
                frames = new List<Image>();
            }
            //关闭蓝色发光边外框
            frames.Add(CreateBackgroundFrame(false, false, false));
            frames.Add(CreateBackgroundFrame(false, false, false));
            frames.Add(CreateBackgroundFrame(false, false, false));
        }
        private void DestroyFrames()
        {
            if (frames != null)
            {
                while (frames.Count > 0)
                {
                    // Disposing from the end and removing each entry leaves an empty list to
                    // refill, with no disposed images left in it.
                    frames[frames.Count - 1].Dispose();
                    frames.RemoveAt(frames.Count - 1);
                }
            }
        }
        private Image CreateBackgroundFrame(bool bPressed, bool bHovered, bool bEnabled)
        {
            Rectangle rect = ClientRectangle;
            // Zero and negative sizes clamp to 1 pixel, since a Bitmap needs both above 0.
            rect.Width = (rect.Width <= 0) ? 1 : rect.Width;
            rect.Height = (rect.Height <= 0) ? 1 : rect.Height;
            Image image = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Transparent);
                DrawButtonBackground(g, rect, bPressed, bHovered, bEnabled, Color.FromArgb(0, 0, 0, 0));
            }
            return image;
        }
        private void DrawButtonBackground(Graphics g, Rectangle rectangle, bool bPressed, bool bHovered, bool bEnabled, Color backColor)
        {
            //set anti-alias
            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            //draw frame
            Rectangle frameRect = rectangle;
            // Width and height shrink by one so the right and bottom edges stay inside the bitmap,
            // so for a 100x30 client area the path spans x 0 to 99 and y 0 to 29.
            frameRect.Width -= 1;
            frameRect.Height -= 1;
            using (GraphicsPath frameRoundPath = CreateRoundRectangle(frameRect, 4))
            {
                // This pen's colour has alpha 0, so on the transparent bitmap from
                // CreateBackgroundFrame the outline changes no pixels.
                using (Pen framePen = new Pen(Color.FromArgb(0, 0, 0, 0)))
                {
                    g.DrawPath(framePen, frameRoundPath);
                }
            }

            //recover anti-alias
            g.SmoothingMode = oldMode;
        }
        private void DrawForegroundFromButton(PaintEventArgs pevent)
        {
            // The hidden button is created once and reused on every paint. Its parent is a
            // TransparentControl that draws nothing, and it is not a child of this control, so it
            // serves only as a renderer.
            if (imageButton == null)
            {
                imageButton = new System.Windows.Forms.Button();
                imageButton.Parent = new TransparentControl();
                imageButton.SuspendLayout();
                imageButton.BackColor = System.Drawing.Color.Transparent;
                imageButton.FlatAppearance.BorderSize = 0;
                imageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            }
            else
            {
                imageButton.SuspendLayout();
            }

            imageButton.AutoEllipsis = AutoEllipsis;
            if (Enabled)
            {
                imageButton.ForeColor = ForeColor;
            }
            else
            {
                // Disabled text takes three parts foreground to one part stored BackColor per
                // channel, so white text on black gives (3*255+0)>>2 = 191 in each channel.
                imageButton.ForeColor = Color.FromArgb((3 * ForeColor.R + backColor.R) >> 2, (3 * ForeColor.G + backColor.G) >> 2,
                                            (3 * ForeColor.B + backColor.B) >> 2);
            }
            imageButton.Font = Font;
            imageButton.RightToLeft = RightToLeft;
            if (currentImage != null)
            {
                imageButton.Image = currentImage;
                if (!Enabled)
                {
                    Size imageSize = currentImage.Size;
                    // The red, green and blue output columns use identical weights, so every pixel
                    // becomes gray. Alpha passes through, and the last row adds the same offset to
                    // each colour channel, lightening the result.
                    ColorMatrix newColorMatrix = new ColorMatrix(new float[][]{
                           new float[]{.2125f,.2125f,.2125f, 0.0f, 0.0f},
                           new float[]{.2577f,.2577f,.2577f, 0.0f, 0.0f},
                           new float[]{.0361f,.0361f,.0361f, 0.0f, 0.0f},
                           new float[]{0.0f,  0.0f,  0.0f,   1.0f, 0.0f},
                           new float[]{.38f,  .38f,  .38f,   0.0f, 1.0f}});
                    ImageAttributes attr = new ImageAttributes();
                    attr.ClearColorKey();
                    attr.SetColorMatrix(newColorMatrix);
                    // A new gray bitmap is made on every disabled paint, so the previous one is
                    // disposed first, and the hidden button is pointed at the new one before it is
                    // drawn into.
                    if (grayImage != null)
                        grayImage.Dispose();
                    grayImage = new Bitmap(currentImage.Width, currentImage.Height);
                    imageButton.Image = grayImage;
                    using (Graphics g = Graphics.FromImage(imageButton.Image))
                    {
                        g.DrawImage(currentImage, new Rectangle(0, 0, imageSize.Width, imageSize.Height), 0, 0, imageSize.Width, imageSize.Height, GraphicsUnit.Pixel, attr);
                    }
                    attr.Dispose();
                }
            }
            imageButton.ImageAlign = ImageAlign;
            imageButton.ImageIndex = ImageIndex;
            imageButton.ImageKey = ImageKey;
            imageButton.ImageList = ImageList;
            imageButton.Padding = Padding;
            // Copying Size lets the hidden button lay out its text and image across this control's
            // whole area.
            imageButton.Size = Size;
            imageButton.Text = Text;
            imageButton.TextAlign = TextAlign;
            imageButton.TextImageRelation = TextImageRelation;
            imageButton.UseCompatibleTextRendering = UseCompatibleTextRendering;
            imageButton.UseMnemonic = UseMnemonic;
            imageButton.ResumeLayout();
            // InvokePaint raises the hidden button's paint with this control's Graphics and clip,
            // so its text and image appear on this control.
            InvokePaint(imageButton, pevent);
        }
        private GraphicsPath CreateRoundRectangle(Rectangle rectangle, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            int left = rectangle.Left;
            int top = rectangle.Top;
            int width = rectangle.Width;
            int height = rectangle.Height;
            // With the radius of 4 used here, each corner arc sits in an 8x8 box and sweeps 90
            // degrees from 180, 270, 0 and 90 in turn. The straight edges start and end radius
            // pixels in from each corner, and CloseFigure links the last edge back to the first
            // arc.
            int diameter = radius << 1;
            path.AddArc(left, top, diameter, diameter, 180, 90);
            path.AddLine(left + radius, top, left + width - radius, top);
            path.AddArc(left + width - diameter, top, diameter, diameter, 270, 90);
            path.AddLine(left + width, top + radius, left + width, top + height - radius);
            path.AddArc(left + width - diameter, top + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(left + width - radius, top + height, left + radius, top + height);
            path.AddArc(left, top + height - diameter, diameter, diameter, 90, 90);
            path.AddLine(left, top + height - radius, left, top + radius);
            path.CloseFigure();
            return path;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The hidden button goes with its host control.
                DestroyFrames();
                if (imageButton != null)
                    imageButton.Parent.Dispose();
                if (grayImage != null)
                    grayImage.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        /// <summary>
        /// Host for the hidden button. Both paint overrides are empty, so it draws nothing of its
        /// own.
        /// </summary>
        private class TransparentControl : Control
        {
            protected override void OnPaintBackground(PaintEventArgs pevent)
            {
            }
            protected override void OnPaint(PaintEventArgs e)
            {
            }
        }
        #endregion internal
    }
}
