// 替身：代替厂商的 TortaVia.Office.Excel 库中的导入基类，只含本模块调用的成员。
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using TortaVia.Utility.Process;

namespace TortaVia.Office.Excel
{
    /// <summary>
    /// Excel 导入基类
    /// </summary>
    public abstract class Import
    {
        /// <summary>
        /// 错误列表
        /// </summary>
        public List<ErrorInfo> Errors { get; } = new List<ErrorInfo>();

        /// <summary>
        /// 第一张表的数据：首行为列名，其后每个有值的行一条
        /// </summary>
        protected DataTable DataInExcel { get; private set; }

        /// <summary>
        /// 存储数据
        /// </summary>
        protected abstract bool SavaData();

        /// <summary>
        /// 需要验证的列名列表
        /// </summary>
        protected virtual string[] GetColomns()
        {
            return new string[0];
        }

        /// <summary>
        /// 检查表中是否含有 GetColomns 的每一列
        /// </summary>
        protected bool CheckData()
        {
            var missing = GetColomns().Where(m => !DataInExcel.Columns.Contains(m)).ToList();
            foreach (var column in missing)
            {
                Errors.Add(new ErrorInfo { IntValue = -1, ShowMessage = "缺少【" + column + "】列" });
            }
            return missing.Count == 0;
        }

        /// <summary>
        /// 读取文件并存储数据
        /// </summary>
        public bool ImportExcel(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                DataInExcel = ReadSheet(WorkbookFactory.Create(stream).GetSheetAt(0));
            }
            return SavaData();
        }

        private static DataTable ReadSheet(ISheet sheet)
        {
            var table = new DataTable();
            var formatter = new DataFormatter(CultureInfo.InvariantCulture);
            var header = sheet.GetRow(sheet.FirstRowNum);
            if (header == null)
            {
                return table;
            }
            for (int i = 0; i < header.LastCellNum; i++)
            {
                table.Columns.Add(formatter.FormatCellValue(header.GetCell(i)));
            }
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                var values = Enumerable.Range(0, table.Columns.Count).Select(i => formatter.FormatCellValue(row.GetCell(i))).ToArray();
                if (values.Any(v => !string.IsNullOrWhiteSpace(v)))
                {
                    table.Rows.Add(values);
                }
            }
            return table;
        }
    }
}
