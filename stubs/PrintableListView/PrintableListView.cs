// Stand-in for the outside PrintableListView control (a ListView that prints its rows), which no
// package registry serves: only the members RemovedPaths uses. It prints the title, the column
// headers when they are shown, every row and a page line ("<Page> <number>") through
// System.Drawing.Printing.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace PrintableListView
{
	public class PrintableListView : ListView
	{
		PrintDocument printDocument = new PrintDocument();
		int nextRow;
		int pageNumber;

		public PrintableListView()
		{
			printDocument.BeginPrint += (object sender, PrintEventArgs e) => {
				nextRow = 0;
				pageNumber = 0;
			};
			printDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
		}

		/// <summary>
		/// Printed in bold above the rows of the first page.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Printed with the page number at the foot of each page.
		/// </summary>
		public string Page { get; set; }

		/// <summary>
		/// Shrinks rows wider than the printable area so every column fits the page width.
		/// </summary>
		public bool FitToPage { get; set; }

		public void Print()
		{
			using (PrintDialog dialog = new PrintDialog()) {
				dialog.Document = printDocument;
				dialog.UseEXDialog = true;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					printDocument.Print();
			}
		}

		public void PageSetup()
		{
			using (PageSetupDialog dialog = new PageSetupDialog()) {
				dialog.Document = printDocument;
				dialog.ShowDialog(this);
			}
		}

		public void PrintPreview()
		{
			using (PrintPreviewDialog dialog = new PrintPreviewDialog()) {
				dialog.Document = printDocument;
				dialog.ShowDialog(this);
			}
		}

		void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle bounds = e.MarginBounds;
			pageNumber++;

			// Without columns the item text takes the whole width.
			int[] widths = new int[Math.Max(Columns.Count, 1)];
			int totalWidth = 0;
			for (int i = 0; i < widths.Length; i++) {
				widths[i] = Columns.Count > 0 ? Columns[i].Width : bounds.Width;
				totalWidth += widths[i];
			}
			float scale = 1f;
			if (FitToPage && totalWidth > bounds.Width)
				scale = (float)bounds.Width / totalWidth;

			// The page line is drawn unscaled below the rows.
			float pageLineHeight = Font.GetHeight(g);
			string pageLine = (Page + " " + pageNumber).Trim();
			using (StringFormat centered = new StringFormat()) {
				centered.Alignment = StringAlignment.Center;
				g.DrawString(pageLine, Font, Brushes.Black, new RectangleF(bounds.Left, bounds.Bottom - pageLineHeight, bounds.Width, pageLineHeight), centered);
			}

			g.TranslateTransform(bounds.Left, bounds.Top);
			g.ScaleTransform(scale, scale);
			float width = bounds.Width / scale;
			float height = (bounds.Height - pageLineHeight * 2) / scale;
			float rowHeight = Font.GetHeight(g) + 4;
			float y = 0;

			using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
			using (Font boldFont = new Font(Font, FontStyle.Bold)) {
				format.Trimming = StringTrimming.EllipsisCharacter;
				if (pageNumber == 1 && !string.IsNullOrEmpty(Title)) {
					float titleHeight = boldFont.GetHeight(g) + 8;
					g.DrawString(Title, boldFont, Brushes.Black, new RectangleF(0, y, width, titleHeight), format);
					y += titleHeight;
				}
				if (HeaderStyle != ColumnHeaderStyle.None && Columns.Count > 0) {
					DrawRow(g, boldFont, format, y, rowHeight, widths, delegate (int i) { return Columns[i].Text; });
					y += rowHeight;
					g.DrawLine(Pens.Black, 0, y - 2, Math.Min(totalWidth, width), y - 2);
				}
				while (nextRow < Items.Count && (y + rowHeight <= height || y == 0)) {
					ListViewItem item = Items[nextRow];
					DrawRow(g, Font, format, y, rowHeight, widths, delegate (int i) { return i < item.SubItems.Count ? item.SubItems[i].Text : string.Empty; });
					y += rowHeight;
					nextRow++;
				}
			}
			g.ResetTransform();
			e.HasMorePages = nextRow < Items.Count;
		}

		static void DrawRow(Graphics g, Font font, StringFormat format, float y, float rowHeight, int[] widths, Func<int, string> cellText)
		{
			float x = 0;
			for (int i = 0; i < widths.Length; i++) {
				g.DrawString(cellText(i), font, Brushes.Black, new RectangleF(x + 2, y + 2, widths[i] - 4, rowHeight - 2), format);
				x += widths[i];
			}
		}
	}
}
