/*
 * Keeps a tag list's selected item strings for XmlSerializer; the list starts empty rather than
 * null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LinkerUtil.Classes
{
	[Serializable]
	[XmlRoot]
	public sealed class SmartQTagListViewSettings
	{
		private List<string> selectedItems = new List<string>();

		[XmlAttribute("selectedItems")]
		public List<string> SelectedItems
		{
			get
			{
				return selectedItems;
			}
			set
			{
				selectedItems = value;
			}
		}
	}
}
