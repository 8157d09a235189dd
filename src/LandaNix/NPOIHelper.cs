using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace LandaNix
{
    public static class NPOIHelper
    {
        /// <summary>
        /// 把 DataTable 导出为 .xls：第一行为列名，其后每行一条记录。
        /// </summary>
        public static void Export(DataTable table, string sheetName, string fileName)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow header = sheet.CreateRow(0);
            for (int i = 0; i < table.Columns.Count; i++)
            {
                header.CreateCell(i).SetCellValue(table.Columns[i].ColumnName);
            }
            for (int r = 0; r < table.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(table.Rows[r][i]?.ToString() ?? "");
                }
            }
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
        }
    }
}
