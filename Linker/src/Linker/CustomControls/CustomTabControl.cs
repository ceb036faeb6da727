using System;
using System.Drawing;
using System.Windows.Forms;

namespace Linker.CustomControls
{
	/// <summary>
	/// Settings tab control that paints the tab under the mouse highlighted. The owning form sets
	/// mouseOverTabIndex while the mouse moves over the tabs and -1 when it leaves.
	/// </summary>
	public class CustomTabControl : TabControl
	{
		int overIndex = -1;

		public CustomTabControl()
		{
			DrawMode = TabDrawMode.OwnerDrawFixed;
		}

		/// <summary>
		/// Index of the tab under the mouse, -1 for none; a change repaints the tabs.
		/// </summary>
		public int mouseOverTabIndex
		{
			get { return overIndex; }
			set
			{
				if (overIndex != value) {
					overIndex = value;
					Invalidate();
				}
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			TabPage page = TabPages[e.Index];
			Color backColor = e.Index == overIndex ? SystemColors.GradientActiveCaption : page.BackColor;
			using (SolidBrush brush = new SolidBrush(backColor)) {
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
			TextRenderer.DrawText(e.Graphics, page.Text, Font, e.Bounds, page.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			base.OnDrawItem(e);
		}
	}
}
