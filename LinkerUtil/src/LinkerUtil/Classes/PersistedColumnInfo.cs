/*
 * Holds one column's name, width and index as XML attributes, so XmlSerializer writes each column
 * as a single element with three attributes.
 */
using System;
using System.Xml.Serialization;

namespace LinkerUtil.Classes
{
	[Serializable]
	public sealed class PersistedColumnInfo
	{
		private string name;

		private int width;

		private int index;

		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[XmlAttribute("width")]
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		[XmlAttribute("index")]
		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}
	}
}
