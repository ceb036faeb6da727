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
			// Top-level nodes keep their order, one being added goes after them; only child nodes
			// compare by Text.
			if (tx.Level==0) return (tx.TreeView==null ? int.MaxValue : tx.Index).CompareTo(ty.TreeView==null ? int.MaxValue : ty.Index);
			return String.Compare(tx.Text,ty.Text);
		}
	}
}
