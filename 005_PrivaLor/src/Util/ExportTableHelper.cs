using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace PrivaLor.Util
{
    public class ExportTableHelper
    {
        /// <summary>
        /// Asks for an .xls file and writes the list into it: the head lines in the first row's cell, the column
        /// headers, then the rows (the importers skip two head rows).
        /// Returns "SUCCESSFULL", "CANCEL", or the error message.
        /// </summary>
        public static string ExportListViewSave(ListView listView, List<int> colSize, string head, string fileName)
        {
            SaveFileDialog dlg = new SaveFileDialog { Filter = "Excel (*.xls)|*.xls", FileName = fileName };
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return "CANCEL";
            }
            try
            {
                HSSFWorkbook book = new HSSFWorkbook();
                ISheet sheet = book.CreateSheet("Sheet1");
                int r = 0;
                sheet.CreateRow(r++).CreateCell(0).SetCellValue(head.TrimEnd());
                IRow row = sheet.CreateRow(r++);
                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(listView.Columns[i].Text);
                    if (i < colSize.Count) sheet.SetColumnWidth(i, colSize[i] * 256);
                }
                foreach (ListViewItem item in listView.Items)
                {
                    row = sheet.CreateRow(r++);
                    for (int i = 0; i < item.SubItems.Count; i++)
                    {
                        row.CreateCell(i).SetCellValue(item.SubItems[i].Text);
                    }
                }
                using (FileStream fs = File.Create(dlg.FileName))
                {
                    book.Write(fs);
                }
                return "SUCCESSFULL";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
