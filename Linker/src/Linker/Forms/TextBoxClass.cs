/*
 * Turns a wrapped TextBox into a search box by intercepting its window messages once this
 * NativeWindow is attached to the box's handle. Each message first goes through default
 * processing. A left click on the right side of a focused, non-empty box clears the text. Mouse
 * moves pick the cursor to match that click area. Paint messages then draw over the whole window:
 * a hint and search icon when the box is empty and unfocused, the background and a clear icon when
 * it has text, and a border in every case.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using LinkerUtil;
using System.Threading;

namespace Linker.Forms
{
    public class TextBoxClass : NativeWindow
    {
        private TextBox tbx_contained;
        public TextBoxClass(TextBox tb)
        {
            tbx_contained = tb;
        }
        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr WND);

        [DllImport("user32.dll")]
        private static extern bool ReleaseDC(IntPtr WND, IntPtr DC);

        private static int WM_NCPAINT = 133;
        private static int WM_ERASEBKGND = 20;
        private static int WM_PAINT = 15;
        private static int WM_LBUTTONUP = 514;
        private static int WM_MOUSEMOVE = 512;

        protected override void WndProc(ref Message m)
        {
            // Default handling runs first, so the custom drawing below lands on top of what the
            // control painted itself.
            base.WndProc(ref m);

            if (m.Msg == WM_LBUTTONUP)
            {
                // Shifting left then arithmetic-right by 16 sign-extends the low word of LParam,
                // giving the client x; e.g. LParam 0x00050070 yields x = 112.
                int x = (int)m.LParam << 16 >> 16;

                int y = (int)m.LParam;

                if (tbx_contained.Focused && tbx_contained.Text.Length > 0)
                {

                    // Clicks with x beyond 106 clear the text. Any other click only invalidates
                    // the box so the paint branch redraws it.
                    if (x > 106)
                    {
                        tbx_contained.Text = string.Empty;
                    }
                    else
                    {
                        tbx_contained.Invalidate();
                    }

                }

            }
            if (m.Msg == WM_MOUSEMOVE)
            {
                int x = (int)m.LParam << 16 >> 16;

                int y = (int)m.LParam ;

                if (tbx_contained.Focused)
                {

                    // Mirrors the click test so the arrow cursor shows only where a click would
                    // clear non-empty text.
                    if (x > 106 && tbx_contained.Text.Length > 0)
                    {
                        tbx_contained.Cursor = Cursors.Arrow;
                    }
                    else
                    {
                        tbx_contained.Cursor = Cursors.IBeam;
                    }

                }
                else
                {
                    tbx_contained.Cursor = Cursors.Default;
                }
            }

            if (m.Msg == WM_PAINT || m.Msg == WM_ERASEBKGND || m.Msg == WM_NCPAINT)
            {


                Graphics g = null;
                // The window DC covers the non-client area too, so drawing at 0,0 includes the
                // border region. The finally block releases it with ReleaseDC.
                IntPtr hDC = GetWindowDC(m.HWnd);
                if (hDC != IntPtr.Zero)
                {
                    try
                    {
                        g = Graphics.FromHdc(hDC);

                        if (tbx_contained.Text.Length ==0)
                        {

                            // The hint text is looked up from FrmMain's resources for the current
                            // UI culture on every paint message.
                            string noText = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain)).GetString("frmMain_txt_search_noText", Thread.CurrentThread.CurrentUICulture);
                            try
                            {
                                if (!tbx_contained.Focused)
                                {
                                    using (Font hintFont = new Font(tbx_contained.Font, FontStyle.Italic))
                                    using (SolidBrush hintBrush = new SolidBrush(tbx_contained.ForeColor))
                                        g.DrawString(noText, hintFont, hintBrush, new PointF(3, 3));
                                    // Square icon at the right edge; for a 130x20 box it is drawn
                                    // at (114, 4) with size 12.
                                    g.DrawImage(AppResources.search, tbx_contained.Width - tbx_contained.Height + 4, 4, tbx_contained.Height - 8, tbx_contained.Height - 8);

                                }
                            }
                            catch { }
                            

                        }
                        else
                        {


                            using (SolidBrush backBrush = new SolidBrush(tbx_contained.BackColor))
                                g.FillRectangle(backBrush, 0, 0, tbx_contained.Width, tbx_contained.Height);
                            // The clear icon fills the right-hand square; for a 130x20 box it
                            // starts at x 111 with size 19.
                            g.DrawImage(AppResources.search_clear, tbx_contained.Width - tbx_contained.Height + 1, 1, tbx_contained.Height - 1, tbx_contained.Height - 1);

                        }



                        // Subtracting 1 from width and height keeps the one-pixel outline inside
                        // the window bounds.
                        using (Pen borderPen = new Pen(Color.FromKnownColor(KnownColor.SteelBlue)))
                            g.DrawRectangle(borderPen, 0, 0, tbx_contained.Width - 1, tbx_contained.Height - 1);

                    }
                    catch (Exception ex)
                    {
                        LogManager.GetInstance().SaveLogException(ex);
                    }
                    finally
                    {
                        if (g != null)
                            g.Dispose();

                        m.Result = new IntPtr(1);
                        ReleaseDC(m.HWnd, hDC);
                    }
                }
            }

        }
    }
}
