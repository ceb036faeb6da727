/*
 * Records a tree view's selected node as index, level and path attributes; the three values are
 * stored independently, and nothing here keeps them consistent.
 */
using System;
using System.Xml.Serialization;

namespace LinkerUtil.Classes
{
	[Serializable]
	[XmlRoot]
	public sealed class SmartQTreeViewSettings
	{
		private int selectedNodeIndex;

		private int selectedNodeLevel;

		/// <summary>
		/// Stays null until it is set; XmlSerializer omits a null attribute.
		/// </summary>
		private string selectedNodePath;

		[XmlAttribute("selectedNodeIndex")]
		public int SelectedNodeIndex
		{
			get
			{
				return selectedNodeIndex;
			}
			set
			{
				selectedNodeIndex = value;
			}
		}

		[XmlAttribute("selectedNodeLevel")]
		public int SelectedNodeLevel
		{
			get
			{
				return selectedNodeLevel;
			}
			set
			{
				selectedNodeLevel = value;
			}
		}

		[XmlAttribute("selectedNodePath")]
		public string SelectedNodePath
		{
			get
			{
				return selectedNodePath;
			}
			set
			{
				selectedNodePath = value;
			}
		}
	}
}
