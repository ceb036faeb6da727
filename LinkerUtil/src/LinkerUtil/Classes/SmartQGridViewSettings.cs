/*
 * Persists a grid's sort column, sort order and column list through XmlSerializer; each
 * PersistedColumnInfo becomes a Column element inside Columns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LinkerUtil.Classes
{
	[Serializable]
	[XmlRoot]
	public sealed class SmartQGridViewSettings
	{
		private List<PersistedColumnInfo> columns = new List<PersistedColumnInfo>();

		private int sortColumn;

		private SortOrder sortOrder;

		[XmlAttribute("sortColumn")]
		public int SortColumn
		{
			get
			{
				return sortColumn;
			}
			set
			{
				sortColumn = value;
			}
		}

		[XmlAttribute("sortOrder")]
		public SortOrder SortOrder
		{
			get
			{
				return sortOrder;
			}
			set
			{
				sortOrder = value;
			}
		}

		[XmlArray("Columns")]
		[XmlArrayItem("Column")]
		public List<PersistedColumnInfo> Columns
		{
			get
			{
				// If the field is null after Columns was set to null, the getter returns a new
				// empty list that is not stored, so anything added to it is lost.
				return columns ?? new List<PersistedColumnInfo>();
			}
			set
			{
				columns = value;
			}
		}
	}
}
