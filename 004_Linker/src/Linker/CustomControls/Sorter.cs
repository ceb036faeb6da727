using System;
using System.Collections;
using System.Windows.Forms;

namespace Linker.CustomControls
{
	public class Sorter : IComparer
	{
		#region · Policies ·
		public bool first = true;

		#endregion
		#region · Constructor ·
		public Sorter()
		{}
		#endregion

		public int Compare(object x,object y)
		{
			TreeNode tx,ty;
			tx=x as TreeNode;
			ty=y as TreeNode;
			// A top-level x always sorts before y, so root entries are never reordered by text;
			// only child nodes compare by Text.
			if (tx.Level==0) return -1;
			return String.Compare(tx.Text,ty.Text);
		}
	}
}
