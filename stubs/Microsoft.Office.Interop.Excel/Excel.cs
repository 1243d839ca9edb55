// Stand-in for Microsoft Excel and its interop assembly Microsoft.Office.Interop.Excel: Excel cannot run here
// and no registry serves the interop package. It holds only the types and members that ZentaVia's
// DataExporter.SaveAsExcel and DataImporter.ImportFromExcel call, and does their work through NPOI:
// real .xls files are written, and .xls and .xlsx files are read.
using System;
using System.IO;
using NPOI.SS;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public enum XlPlatform
    {
        xlWindows = 2
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        /// <summary>
        /// These flags are only stored in this stub and have no effect, unlike Excel, where they
        /// control alerts, screen redraw, visibility and user input.
        /// </summary>
        public bool DisplayAlerts { get; set; }

        public bool ScreenUpdating { get; set; }

        public bool Visible { get; set; }

        public bool UserControl { get; set; }

        public bool Interactive { get; set; }

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// Empty in this stub, unlike Excel, where Quit closes the Excel application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// Новая книга .xls с одним листом.
        /// </summary>
        public Workbook Add(object Template)
        {
            // Template is ignored in this stub, whereas Excel uses it to choose what the new
            // workbook is based on.
            IWorkbook book = new HSSFWorkbook();
            book.CreateSheet("Sheet1");
            return new Workbook(book, null);
        }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            // Only Filename is used; ReadOnly, Password and the other arguments are ignored,
            // unlike Excel, which applies them.
            using (FileStream file = File.OpenRead(Filename))
            {
                return new Workbook(WorkbookFactory.Create(file), Filename);
            }
        }
    }

    public class Workbook
    {
        internal readonly IWorkbook Book;
        string fileName;

        /// <summary>
        /// Как Workbook.Saved в Excel: false, пока изменения не сохранены.
        /// </summary>
        internal bool Saved = true;

        internal Workbook(IWorkbook book, string fileName)
        {
            Book = book;
            this.fileName = fileName;
            Sheets = new Sheets(this);
        }

        public Sheets Sheets { get; private set; }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            // FileFormat is ignored, so the book is written in the format NPOI holds it in, while
            // Excel converts the file to the given FileFormat.
            Save((string)Filename);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (true.Equals(SaveChanges) && !Saved)
            {
                Save(Filename as string ?? fileName);
            }
            Book.Close();
        }

        void Save(string fileName)
        {
            using (FileStream file = File.Create(fileName))
            {
                Book.Write(file);
            }
            this.fileName = fileName;
            Saved = true;
        }
    }

    public class Sheets
    {
        readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Лист по номеру, начиная с 1.
        /// </summary>
        public object this[object Index]
        {
            // Only numeric indexes work in this stub; a sheet name fails in Convert.ToInt32,
            // whereas Excel accepts sheet names.
            get { return new Worksheet(workbook, workbook.Book.GetSheetAt(Convert.ToInt32(Index) - 1)); }
        }
    }

    public class Worksheet
    {
        internal readonly Workbook Workbook;
        internal readonly ISheet Sheet;

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
        }

        /// <summary>
        /// Все ячейки листа в пределах листа .xls.
        /// </summary>
        public Range Cells
        {
            get
            {
                SpreadsheetVersion version = SpreadsheetVersion.EXCEL97;
                return new Range(this, 0, 0, version.LastRowIndex, version.LastColumnIndex);
            }
        }

        public Range Columns
        {
            get { return Cells; }
        }

        /// <summary>
        /// Range[cell1, cell2]: диапазон между двумя ячейками.
        /// </summary>
        public Range Range
        {
            get { return Cells; }
        }
    }

    public class Range
    {
        readonly Worksheet worksheet;
        readonly int firstRow, firstColumn, lastRow, lastColumn;

        internal Range(Worksheet worksheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.worksheet = worksheet;
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        /// <summary>
        /// [row, column]: ячейка диапазона по номерам, начиная с 1; присваивание задаёт её значение.
        /// [cell1, cell2], где обе ячейки - Range: диапазон между ними.
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get
            {
                Range first = RowIndex as Range, last = ColumnIndex as Range;
                if (first != null && last != null)
                {
                    return new Range(worksheet, Math.Min(first.firstRow, last.firstRow),
                        Math.Min(first.firstColumn, last.firstColumn), Math.Max(first.lastRow, last.lastRow),
                        Math.Max(first.lastColumn, last.lastColumn));
                }
                int row = firstRow + Convert.ToInt32(RowIndex) - 1;
                int column = firstColumn + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(worksheet, row, column, row, column);
            }
            set
            {
                object data = value;
                ICell cell = GetCell(firstRow + Convert.ToInt32(RowIndex) - 1, firstColumn + Convert.ToInt32(ColumnIndex) - 1);
                if (data is string)
                {
                    cell.SetCellValue((string)data);
                }
                else
                {
                    cell.SetCellValue(Convert.ToDouble(data));
                }
                worksheet.Workbook.Saved = false;
            }
        }

        /// <summary>
        /// Значение первой ячейки: число, текст или null, если она пуста.
        /// </summary>
        public object get_Value(object RangeValueDataType)
        {
            IRow row = worksheet.Sheet.GetRow(firstRow);
            ICell cell = row == null ? null : row.GetCell(firstColumn);
            if (cell == null || cell.CellType == CellType.Blank) return null;
            // A date cell comes back as a double in this stub, where Excel's Value returns a
            // DateTime.
            if (cell.CellType == CellType.Numeric) return cell.NumericCellValue;
            return cell.ToString();
        }

        public object ColumnWidth
        {
            set
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    worksheet.Sheet.SetColumnWidth(column, (int)(Convert.ToDouble(value) * 256));
                }
                worksheet.Workbook.Saved = false;
            }
        }

        public object NumberFormat
        {
            set
            {
                short format = worksheet.Workbook.Book.CreateDataFormat().GetFormat((string)value);
                SetStyleProperty(CellUtil.DATA_FORMAT, format);
            }
        }

        public Interior Interior
        {
            get { return new Interior(this); }
        }

        internal void SetStyleProperty(string name, object value)
        {
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    CellUtil.SetCellStyleProperty(GetCell(row, column), worksheet.Workbook.Book, name, value);
                }
            }
            worksheet.Workbook.Saved = false;
        }

        internal HSSFWorkbook Book
        {
            get { return (HSSFWorkbook)worksheet.Workbook.Book; }
        }

        ICell GetCell(int row, int column)
        {
            return CellUtil.GetCell(CellUtil.GetRow(row, worksheet.Sheet), column);
        }
    }

    public class Interior
    {
        readonly Range range;

        internal Interior(Range range)
        {
            this.range = range;
        }

        /// <summary>
        /// Цвет заливки в виде 0xBBGGRR, как в Excel; в файле .xls - ближайший цвет его палитры.
        /// </summary>
        public object Color
        {
            set
            {
                int color = Convert.ToInt32(value);
                short index = range.Book.GetCustomPalette().FindSimilarColor((byte)color, (byte)(color >> 8),
                    (byte)(color >> 16)).Indexed;
                range.SetStyleProperty(CellUtil.FILL_FOREGROUND_COLOR, index);
                range.SetStyleProperty(CellUtil.FILL_PATTERN, (short)FillPattern.SolidForeground);
            }
        }
    }
}
