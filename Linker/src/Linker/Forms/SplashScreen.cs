using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Linker.Forms
{
	/// <summary>
	/// Borderless, fixed-size splash window drawn through a layered window so it can fade in with
	/// per-pixel alpha.
	/// </summary>
	public class SplashScreen : Form
	{
		private ContextMenuStrip contextMenuStrip1;

		internal int opacity;
		private IContainer components;
		private ToolStripMenuItem exitToolStripMenuItem;

		public SplashScreen()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.exitToolStripMenuItem = new ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.exitToolStripMenuItem });
			this.contextMenuStrip1.Name = StringTable.contextMenuStrip1__27;
			this.contextMenuStrip1.ShowImageMargin = false;
			this.contextMenuStrip1.Size = new System.Drawing.Size(128, 48);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = StringTable.exitToolStripMenuItem_20;
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.exitToolStripMenuItem.Text = StringTable.Close;
			this.exitToolStripMenuItem.Click += (object sender, EventArgs e) => {
				this.Close();
			};
			// 
			// SplashScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = SystemColors.Control;
			this.BackgroundImage = AppResources.panel;
			this.BackgroundImageLayout = ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(380, 382);
			this.ControlBox = false;
			this.Cursor = Cursors.Default;
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(380, 382);
			this.MinimumSize = new System.Drawing.Size(380, 382);
			this.Name = StringTable.FormOptionsSplashScreenInit;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = StringTable.FormOptionsSplashScreenInit;
			this.TopMost = true;
			this.Load += new EventHandler(this.SplashScreen_Load);
			this.MouseDown += (object sender, MouseEventArgs e) => {
				this.contextMenuStrip1.Show(this, new System.Drawing.Point(e.X, e.Y));
			};
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// WS_EX_LAYERED makes the window layered, so its content comes from UpdateLayeredWindow
		/// rather than from normal painting.
		/// </summary>
		protected override CreateParams CreateParams {
			get {
				CreateParams cp = base.CreateParams;
				//WS_EX_LAYERED
				cp.ExStyle |= 0x80000;
				return cp;
			}
		}

		/// <summary>
		/// Updates the layered window
		/// </summary>
		/// <param name="backgroundImage">The Image to display as background</param>
		/// <param name="blendFactor">The blend factor (0-255)</param>
		public void UpdateFormDisplay(Image backgroundImage, int blendFactor)
		{
			if (this != null && !this.Disposing) {
				//the screen DC
				IntPtr screenDC = NativeMethods.GetDC(IntPtr.Zero);
				//a DC compatible with the screen DC
				IntPtr memDC = NativeMethods.CreateCompatibleDC(screenDC);
				//a handle to the alpha-bitmap
				IntPtr hBitmap = IntPtr.Zero;
				//a handle to the previous bitmap on the compatible DC
				IntPtr oldBitmap = IntPtr.Zero;
				try {
					//create a Bitmap object from the Image
					Bitmap bmp = new Bitmap(backgroundImage);
					//get the Bitmap handle
					hBitmap = bmp.GetHbitmap(Color.FromArgb(0));
					//select the bitmap into the compatible DC
					oldBitmap = NativeMethods.SelectObject(memDC, hBitmap);
					//the size of the bitmap
					Size size = bmp.Size;
					//the point where the bitmap is copied on the compatible DC
					Point copyPosition = new Point(0, 0);
					//the position of the window on the screen
					Point positionOnScreen = new Point(this.Left, this.Top);
					NativeMethods.BlendFunction blend = new NativeMethods.BlendFunction();
					blend.BlendOp = 0;
					blend.BlendFlags = 0;
					blend.SourceConstantAlpha = (byte)blendFactor;
					// AlphaFormat 1 is AC_SRC_ALPHA, so the bitmap's own alpha channel is used
					// together with the constant alpha.
					blend.AlphaFormat = 1;
					//use the UpdateLayeredWindow to do all the work (2 = ULW_ALPHA)
					NativeMethods.UpdateLayeredWindow(this.Handle, screenDC, ref positionOnScreen, ref size, memDC, ref copyPosition, 0, ref blend, 2);
					//clean up
					bmp.Dispose();
					// The release steps run only when no exception occurs; errors are swallowed,
					// so a failed update leaves the window as it was.
					NativeMethods.ReleaseDC(IntPtr.Zero, screenDC);
					if (hBitmap != IntPtr.Zero) {
						// The old bitmap is selected back first, because a bitmap still selected
						// into a DC cannot be deleted.
						NativeMethods.SelectObject(memDC, oldBitmap);
						NativeMethods.DeleteObject(hBitmap);
					}
					NativeMethods.DeleteDC(memDC);
				} catch {
				}
			}
		}

		private void SplashScreen_Load(object sender, EventArgs e)
		{
			this.UpdateFormDisplay(this.BackgroundImage, this.opacity);
		}

		/// <summary>
		/// On paint event, update the form
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Painting is replaced by a redraw of the layered window; base.OnPaint is not called.
			this.UpdateFormDisplay(this.BackgroundImage, this.opacity);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
