/*
 * Turns a label into an image button that swaps its shown Image as the mouse enters, presses and
 * leaves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Linker.CustomControls
{
	public class ToolStripImageButton : ToolStripLabel
	{
		Image myImage, mouseDownImage, hoverImage;

		public Image ButtonImage
		{
			get { return myImage; }
			set
			{
				myImage = value;
				// Setting ButtonImage also shows it at once; it is the resting image restored on
				// mouse up and leave.
				Image = value;
			}
		}

		public Image MouseDownImage
		{
			get { return mouseDownImage; }
			set { mouseDownImage = value; }
		}

		public Image MouseHoverImage
		{
			get { return hoverImage; }
			set { hoverImage = value; }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			// With no hover image set, Image becomes null while the pointer is over it.
			Image = MouseHoverImage;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only a left press shows the pressed image, yet any button's release restores
			// ButtonImage.
			if (e.Button == MouseButtons.Left)
				Image = MouseDownImage;
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			Image = ButtonImage;
			base.OnMouseUp(e);
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			Image = ButtonImage;
			base.OnMouseLeave(e);
		}
	}
}
