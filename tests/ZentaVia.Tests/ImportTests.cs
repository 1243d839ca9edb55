/*
 * Checks that DataImporter reads a product list from a text file, from an .xlsx workbook, and from
 * the text that its own item list produces. Each test compares each imported item's ToString form
 * with an expected template|description|cost line.
 */
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ZentaVia.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Turns the items into strings in list order, so a whole import can be checked with one
        /// Assert.Equal.
        /// </summary>
        static string[] Lines(DataImporter importer)
        {
            return importer.Items.Select(item => item.ToString()).ToArray();
        }

        [Fact]
        public void TextImportSkipsEmptyLines()
        {
            string file = Path.GetTempFileName();
            // The blank line between the two records must produce no item, so only two entries are
            // expected.
            File.WriteAllText(file, "4600000000017|Молоко|50\r\n\r\n21\\d+|Весовой товар|420\r\n");
            DataImporter importer = new DataImporter();

            importer.ImportFromText(file);

            Assert.Equal(new[] { "4600000000017|Молоко|50", "21\\d+|Весовой товар|420" }, Lines(importer));
        }

        [Fact]
        public void ExcelImportSkipsTheHeaderAndStopsAtTheFirstEmptyRow()
        {
            // GetTempFileName creates an empty file, and appending .xlsx gives the workbook its
            // own path ending in that extension.
            string file = Path.GetTempFileName() + ".xlsx";
            IWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Товары");
            string[][] rows =
            {
                new[] { "Шаблон", "Описание", "Цена" },
                new[] { "4600000000017", "Молоко", "50" },
                new[] { "21\\d+", "Весовой товар", "420" },
                null,
                new[] { "4607001234567", "После пустой строки", "1" }
            };
            for (int row = 0; row < rows.Length; row++)
            {
                // A null entry leaves its row uncreated, so the sheet has a real gap at row 3 and
                // the record after it must not be imported.
                for (int column = 0; rows[row] != null && column < 3; column++)
                {
                    (sheet.GetRow(row) ?? sheet.CreateRow(row)).CreateCell(column).SetCellValue(rows[row][column]);
                }
            }
            using (FileStream stream = File.Create(file))
            {
                book.Write(stream);
            }
            DataImporter importer = new DataImporter();

            importer.ImportFromExcel(file);

            Assert.Equal(new[] { "4600000000017|Молоко|50", "21\\d+|Весовой товар|420" }, Lines(importer));
        }

        [Fact]
        public void ListIsKeptInTheSettingsText()
        {
            DataImporter imported = new DataImporter();
            imported.ReadFromText("4600000000017|Молоко|50\r\n21\\d+|Весовой товар|420\r\n");
            // Items.ToString() is the form stored in settings, and reading it back must rebuild
            // the same two items in the same order.
            Properties.Settings.Default.Templates = imported.Items.ToString();

            DataImporter loaded = new DataImporter();
            loaded.ReadFromText(Properties.Settings.Default.Templates);

            Assert.Equal(Lines(imported), Lines(loaded));
            Assert.Equal(2, loaded.Items.Count);
        }
    }
}
