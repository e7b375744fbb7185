using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Common
{
	// 图片造型用
	public class BitmapRegion
	{
		#region Windows WS_EX_LAYERED Style Window Holder And Control

        public BitmapRegion()
        {
        }

        // Creates control shape from image
        public static void CreateControlRegion(Control control, Image img)
        {
            // Copies the image into a new Bitmap so the bitmap overload can be used for any Image.
            CreateControlRegion(control, new Bitmap(img));
        }

        // Creates control shape from bitmap
        public static void CreateControlRegion(Control control, Bitmap bitmap)
        {
            // A null control or bitmap makes this a no-op.
            if (control == null || bitmap == null)
            {
                return;
            }

            control.Width = bitmap.Width; // if don't set control will clip image
            control.Height = bitmap.Height;

            if (control is Form)
            {
                Form f = (Form)control;
                // The form is made larger than the bitmap, but the region set below still limits
                // what shows to the figure's pixels.
                f.Width = f.Width + 15;
                f.Height = f.Height + 35;

                f.FormBorderStyle = FormBorderStyle.None; //change the borderstyle of the form to none
                f.BackgroundImage = bitmap;

                // 作图
                GraphicsPath gp = CalculateControlGraphicsPath(bitmap);
                // Only the non-mask pixels stay visible and receive mouse input.
                f.Region = new Region(gp); 
                gp.Dispose();
            }
            else if (control is Button)
            {
                Button f = (Button)control;
                // Text is cleared so only the background image shows inside the shaped button.
                f.Text = "";
                f.Cursor = Cursors.Hand;
                f.BackgroundImage = bitmap;
                // 作图
                GraphicsPath gp = CalculateControlGraphicsPath(bitmap);
                f.Region = new Region(gp);
                gp.Dispose();
            }
        }

        // Calculate the graphics path that representing the figure in the bitmap 
        // excluding the transparent color which is the top left pixel.
        public static GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            GraphicsPath gp = new GraphicsPath();

            // The top-left pixel is the mask colour. Every pixel exactly equal to it is left out,
            // including any inside the figure.
            Color mask = bitmap.GetPixel(0, 0);

            int xStart = 0;
            for (int yAxis = 0; yAxis < bitmap.Height; yAxis++)
            {
                xStart = 0;

                // 扫描像素，首先找到一个非背景的
                for (int xAxis = 0; xAxis < bitmap.Width; xAxis++)
                {
                    // Color equality compares the full ARGB value, so a pixel that differs from
                    // the mask only in alpha is kept.
                    if (bitmap.GetPixel(xAxis, yAxis) == mask)
                    {
                        continue;
                    }
                    else
                    {
                        xStart = xAxis;

                        // 找到一个非背景的，下面找到背景并保存下来
                        int xEnd = xAxis;

                        // 向后扫描是否还有非背景的，没有就直接跳过循环了，加快速度
                        int i;
                        for (i = xAxis; i < bitmap.Width; i++)
                        {
                            if (bitmap.GetPixel(i, yAxis) == mask)
                            {
                                break;
                            }
                        }
                        
                        // xEnd is exclusive. For the row mask,A,A,mask the run is x=1, width 2.
                        // Each run becomes a 1-pixel-high rectangle. Setting xAxis to xEnd lets
                        // the loop increment skip the mask pixel that ended the run.
                        xEnd = i;

                        // 添加图形草图
                        gp.AddRectangle(new Rectangle(
                            xStart, yAxis, xEnd - xStart, 1));

                        // 更改坐标轴
                        xAxis = xEnd;
                    }
                }    
            }

            return gp;
        }
		#endregion Windows WS_EX_LAYERED Style Window Holder And Control
	}
}
