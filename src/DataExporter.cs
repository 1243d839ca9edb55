/*
 * Writes a Hashtable of key/count pairs to disk, either as "key: value" text lines or as an Excel
 * workbook with a two-column table under a coloured header row. Both save methods first create the
 * target folder if it is missing.
 */
using System;
using System.Collections;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZentaVia
{
    class DataExporter
    {
        /// <summary>
        /// A Hashtable does not keep insertion order, so rows in both outputs come out in no
        /// particular order.
        /// </summary>
        public Hashtable Data { get; private set; }

        public DataExporter(Hashtable data)
        {
            Data = data;
        }

        void ForceDirectory(string fileName)
        {
            string path = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void SaveAsText(string fileName)
        {
            ForceDirectory(fileName);
            // File.Create overwrites an existing file.
            using (FileStream fs = File.Create(fileName))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                IDictionaryEnumerator enumerator = Data.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    sw.WriteLine(string.Format("{0}: {1}", enumerator.Key, enumerator.Value));
                }
            }
        }

        public void SaveAsExcel(string fileName)
        {
            ForceDirectory(fileName);
            // Any failure, including Excel being unavailable, is logged as critical rather than
            // thrown to the caller.
            try
            {
                Excel.Application app = new Excel.Application();
                app.DisplayAlerts = false;
                app.ScreenUpdating = false;
                app.Visible = false;
                app.UserControl = false;
                app.Interactive = false;
                Excel.Workbook workbook = app.Workbooks.Add(1);
#pragma warning disable 612, 618
                Excel.Worksheet worksheet = workbook.Sheets[1] as Excel.Worksheet;
#pragma warning restore 612, 618
                worksheet.Columns.ColumnWidth = 30;
                worksheet.Cells[1, 1] = "Штрих-код";
                worksheet.Cells[1, 2] = "Количество";
                Excel.Range range = worksheet.Range[worksheet.Cells[1, 1], worksheet.Cells[1, 2]];
                range.Interior.Color = 0x00ffff;
                IDictionaryEnumerator enumerator = Data.GetEnumerator();
                // Row 1 holds the header, so data starts at row 2; Excel cell indices are 1-based.
                int row = 2;
                while (enumerator.MoveNext())
                {
                    worksheet.Cells[row, 1] = enumerator.Key;
                    worksheet.Cells[row, 2] = enumerator.Value;
                    row++;
                }
                // Example: three entries fill rows 2..4 and leave row at 5, giving the range
                // A2:B5. The "#" format shows long keys as whole digits rather than in exponent
                // form.
                range = worksheet.Range[worksheet.Cells[2, 1], worksheet.Cells[row, 2]];
                range.NumberFormat = "#";
                object missing = System.Type.Missing;
                workbook.SaveAs(fileName, Excel.XlFileFormat.xlWorkbookNormal, missing, missing, missing, missing,
                    Excel.XlSaveAsAccessMode.xlNoChange, missing, missing, missing, missing, missing);
                // Passing true saves to fileName again before Quit closes Excel.
                workbook.Close(true, fileName, missing);
                app.Quit();
            }
            catch (Exception exp)
            {
                Program.Logger.AddMessage(Logger.MessageType.Critical, "Ошибка выгрузки: " + exp.Message);
            }
        }
    }
}
