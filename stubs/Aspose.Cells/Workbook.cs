// Stand-in for the paid outside library Aspose.Cells (never used): the few workbook members the exports call,
// handed on to NPOI; SaveToStream writes a real Excel 97-2003 .xls file, as Aspose does by default.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    public enum TextAlignmentType { General, Left, Center, Right }

    public class Style
    {
        public TextAlignmentType HorizontalAlignment { get; set; }
        public int Number { get; set; }
    }

    public class Workbook
    {
        internal readonly HSSFWorkbook Book = new HSSFWorkbook();
        private readonly Dictionary<string, ICellStyle> _styles = new Dictionary<string, ICellStyle>();

        public Workbook() { Worksheets = new WorksheetCollection(this); }

        public WorksheetCollection Worksheets { get; private set; }

        public MemoryStream SaveToStream()
        {
            var ms = new MemoryStream();
            Book.Write(ms, true);
            ms.Position = 0;
            return ms;
        }

        // one NPOI style per distinct Style value (an .xls file holds at most 4000 styles)
        internal ICellStyle GetStyle(Style style)
        {
            string key = style.HorizontalAlignment + "|" + style.Number;
            ICellStyle s;
            if (!_styles.TryGetValue(key, out s))
            {
                s = Book.CreateCellStyle();
                s.Alignment = style.HorizontalAlignment == TextAlignmentType.Left ? HorizontalAlignment.Left
                    : style.HorizontalAlignment == TextAlignmentType.Center ? HorizontalAlignment.Center
                    : style.HorizontalAlignment == TextAlignmentType.Right ? HorizontalAlignment.Right : HorizontalAlignment.General;
                s.DataFormat = (short)style.Number; // built-in number format index, e.g. 2 = "0.00"
                _styles[key] = s;
            }
            return s;
        }
    }

    public class WorksheetCollection
    {
        private readonly Workbook _book;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal WorksheetCollection(Workbook book) { _book = book; }

        public Worksheet this[int index]
        {
            get
            {
                while (_sheets.Count <= index)
                    _sheets.Add(new Worksheet(_book, _book.Book.CreateSheet("Sheet" + (_sheets.Count + 1))));
                return _sheets[index];
            }
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook book, ISheet sheet) { Cells = new Cells(book, sheet); }
        public Cells Cells { get; private set; }
    }

    public class Cells
    {
        private readonly Workbook _book;
        private readonly ISheet _sheet;

        internal Cells(Workbook book, ISheet sheet) { _book = book; _sheet = sheet; }

        public Cell this[int row, int column]
        {
            get
            {
                IRow r = _sheet.GetRow(row) ?? _sheet.CreateRow(row);
                return new Cell(_book, r.GetCell(column) ?? r.CreateCell(column));
            }
        }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            if (totalRows > 1 || totalColumns > 1)
                _sheet.AddMergedRegion(new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1));
        }

        public void SetColumnWidthPixel(int column, int pixels)
        {
            _sheet.SetColumnWidth(column, Math.Min(255 * 256, pixels * 256 / 7));
        }
    }

    public class Cell
    {
        private readonly Workbook _book;
        private readonly ICell _cell;
        private object _value;

        internal Cell(Workbook book, ICell cell) { _book = book; _cell = cell; }

        public object Value
        {
            // This getter gives back only what was set through this same Cell object, and the
            // Cells indexer builds a new Cell on each call, so reading Cells[r, c].Value afresh
            // gives null here; Aspose.Cells returns the value stored in the cell.
            get { return _value; }
            set
            {
                _value = value;
                // A DateTime is written into the cell as text here, while Aspose.Cells keeps it as
                // a date value.
                if (value == null || value is DBNull) _cell.SetBlank();
                else if (value is bool) _cell.SetCellValue((bool)value);
                else if (value is string || value is DateTime || value is char || !(value is IConvertible)) _cell.SetCellValue(Convert.ToString(value));
                else _cell.SetCellValue(Convert.ToDouble(value));
            }
        }

        public void SetStyle(Style style)
        {
            _cell.CellStyle = _book.GetStyle(style);
        }
    }
}
