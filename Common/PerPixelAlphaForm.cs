/*
 * Shows a borderless form whose shape and translucency come from a 32-bit ARGB bitmap, by making
 * the window layered and handing the bitmap to UpdateLayeredWindow. SetBitmap selects a GDI copy
 * of the bitmap into a memory device context compatible with the screen and pushes it, with one
 * constant opacity, to the form's current position; any BackgroundImage assigned later is sent
 * through SetBitmap the same way.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Common
{
	public class PerPixelAlphaForm : Form
	{
		public PerPixelAlphaForm()
		{
			FormBorderStyle = FormBorderStyle.None;
		}
		public void SetBitmap(Bitmap bitmap)
		{
			SetBitmap(bitmap, 255);
		}
		public void SetBitmap(Bitmap bitmap, byte opacity)
		{
			if(bitmap.PixelFormat != PixelFormat.Format32bppArgb)
				throw new ApplicationException("The bitmap must be 32ppp with alpha-channel.");
			// The screen DC, the memory DC and the GDI bitmap are all released in finally; the old
			// bitmap is selected back into the memory DC before the new one is deleted.
			IntPtr screenDc = Win32.GetDC(IntPtr.Zero);
			IntPtr memDc = Win32.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero, oldBitmap = IntPtr.Zero;
			try
			{
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
				oldBitmap = Win32.SelectObject(memDc, hBitmap);
				Win32.Size size = new Win32.Size(bitmap.Width, bitmap.Height);
				Win32.Point pointSource = new Win32.Point(0, 0);
				Win32.Point topPos = new Win32.Point(Left, Top);
				Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();
				blend.BlendOp = 0;
				blend.BlendFlags = 0;
				blend.SourceConstantAlpha = opacity;
				// AlphaFormat 1 (AC_SRC_ALPHA) makes each pixel's own alpha apply, on top of the
				// SourceConstantAlpha opacity set above.
				blend.AlphaFormat = 1;
				Win32.UpdateLayeredWindow(Handle, screenDc, ref topPos, ref size, memDc, ref pointSource, 0, ref blend, 2);
			}
			finally
			{
				Win32.ReleaseDC(IntPtr.Zero, screenDc);
				if(hBitmap != IntPtr.Zero)
				{
					Win32.SelectObject(memDc, oldBitmap);
					Win32.DeleteObject(hBitmap);
				}
				Win32.DeleteDC(memDc);
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// 0x80000 is WS_EX_LAYERED, the style UpdateLayeredWindow requires.
				cp.ExStyle |= 0x80000;
				return cp;
			}
		}
		protected override void OnBackgroundImageChanged(EventArgs e)
		{
			// Any new background image goes through SetBitmap; clearing it (null) draws nothing.
			// The Bitmap copy is 32bpp ARGB, so it passes the format check, and SetBitmap keeps no
			// reference to it.
			if (BackgroundImage != null)
				using (Bitmap bitmap = new Bitmap(BackgroundImage))
					SetBitmap(bitmap, 255);
			base.OnBackgroundImageChanged (e);
		}
		
		protected override void OnPaint (PaintEventArgs e)
		{
			e.Graphics.DrawArc(Pens.Yellow, new Rectangle((Width - Height) / 2,
				0, Height, Height), 0, 0);
			base.OnPaint (e);
		}
	}
}
