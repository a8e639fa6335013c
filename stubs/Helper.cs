// 替身：代替厂商的 TortaVia.Office.Excel 库中的 NPOI 帮助类，只含本模块调用的成员，基于 NPOI 的 xlsx 工作簿。
using System.Data;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace TortaVia.Office.Excel.NPOI
{
    /// <summary>
    /// NPOI 帮助类
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// 工作簿
        /// </summary>
        public IWorkbook Workbook { get; } = new XSSFWorkbook();

        /// <summary>
        /// 当前工作表
        /// </summary>
        public ISheet WorkSheet { get; private set; }

        public Helper()
        {
            WorkSheet = Workbook.CreateSheet("Sheet1");
        }

        /// <summary>
        /// 新建工作表并设为当前表
        /// </summary>
        public void CreatSheet(string name)
        {
            WorkSheet = Workbook.CreateSheet(name);
        }

        /// <summary>
        /// 从 startCell 起写入表格，每行每列都建单元格（null 写空文本）
        /// </summary>
        public void WriteData(DataTable table, string startCell, bool writeColumnNames, bool boldHeader)
        {
            var start = new CellReference(startCell);
            int rowIndex = start.Row;
            if (writeColumnNames)
            {
                ICellStyle headerStyle = null;
                if (boldHeader)
                {
                    headerStyle = GetCellStyle();
                    var font = Workbook.CreateFont();
                    font.IsBold = true;
                    headerStyle.SetFont(font);
                }
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    var cell = GetCell(rowIndex, start.Col + i, true);
                    cell.SetCellValue(table.Columns[i].ColumnName);
                    if (headerStyle != null)
                    {
                        cell.CellStyle = headerStyle;
                    }
                }
                rowIndex++;
            }
            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    GetCell(rowIndex, start.Col + i, true).SetCellValue(row[i]?.ToString() ?? "");
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// 向单元格写入文本
        /// </summary>
        public void WriteData(string cell, string text)
        {
            var reference = new CellReference(cell);
            GetCell(reference.Row, reference.Col, true).SetCellValue(text);
        }

        /// <summary>
        /// 设置单元格样式
        /// </summary>
        public void SetCellStyle(string cell, ICellStyle style)
        {
            var reference = new CellReference(cell);
            GetCell(reference.Row, reference.Col, true).CellStyle = style;
        }

        /// <summary>
        /// 设置单元格所在列的宽度
        /// </summary>
        public void SetColWidth(string cell, int width)
        {
            WorkSheet.SetColumnWidth(new CellReference(cell).Col, width);
        }

        /// <summary>
        /// 取单元格，create 为 true 时没有则新建行和单元格
        /// </summary>
        public ICell GetCell(int row, int column, bool create)
        {
            var sheetRow = WorkSheet.GetRow(row) ?? (create ? WorkSheet.CreateRow(row) : null);
            return sheetRow?.GetCell(column) ?? (create ? sheetRow.CreateCell(column) : null);
        }

        /// <summary>
        /// 新建工作簿样式
        /// </summary>
        public ICellStyle GetCellStyle()
        {
            return Workbook.CreateCellStyle();
        }
    }
}
