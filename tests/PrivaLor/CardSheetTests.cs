using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PrivaLor.Util;
using Xunit;

namespace Intercom.Tests.PrivaLor
{
    public class CardSheetTests
    {
        /// <summary>
        /// The card table as btnExportCardFile_Click hands it to ExportTableHelper (its save dialog accepted). The card
        /// importers (MainFrame.ReadExcel2, in the WPF window) drop the first two sheet rows and take the rest as cards.
        /// </summary>
        [Fact]
        public void ExportedCardsFollowTheTwoRowsTheImportSkips()
        {
            string path = Path.Combine(Path.GetTempPath(), "cards.xls");
            File.Delete(path);
            var cards = new[]
            {
                new[] { "1", "01", "02", "0304", "0102030405", "Rossi", "", "1", "12345678", "1234" },
                new[] { "2", "01", "02", "0305", "0102030505", "Bianchi", "", "2", "87654321", "" },
            };
            var list = new ListView();
            foreach (string col in new[] { "ID", "Unit", "Floor", "House", "Address", "Name1", "Name2", "Logic", "Card", "Pwd" })
                list.Columns.Add(col, 120);
            foreach (string[] card in cards)
                list.Items.Add(new ListViewItem(card));
            var accept = new Timer { Interval = 300 };
            accept.Tick += (s, e) => { accept.Stop(); Application.OpenForms[0].AcceptButton.PerformClick(); };
            accept.Start();

            string state = ExportTableHelper.ExportListViewSave(list, Enumerable.Repeat(20, 10).ToList(), "line 1\r\nline 2\r\nline 3\r\n", path);

            Assert.Equal("SUCCESSFULL", state);
            ISheet sheet;
            using (FileStream fs = File.OpenRead(path)) sheet = new HSSFWorkbook(fs).GetSheetAt(0);
            Assert.Equal(cards, Enumerable.Range(2, sheet.LastRowNum - 1).Select(r => sheet.GetRow(r).Cells.Select(c => c.StringCellValue).ToArray()));
        }
    }
}
