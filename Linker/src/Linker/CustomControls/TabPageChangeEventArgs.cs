/*
 * Holds the tab currently shown and the tab to switch to, plus a Cancel flag handlers may set to
 * ask that the switch stop.
 */
using System;
using System.Windows.Forms;

namespace Linker.CustomControls
{
	public class TabPageChangeEventArgs : EventArgs
	{
		TabPage current;
		TabPage next;
		public bool Cancel;
		public TabPageChangeEventArgs(TabPage CurrentTab, TabPage NextTab)
		{
			current = CurrentTab;
			next = NextTab;
		}

		public TabPage CurrentTab
		{
			get { return current; }
		}

		public TabPage NextTab
		{
			get { return next; }
		}
	}
}
