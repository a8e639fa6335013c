// 替身：代替厂商的 TortaVia.Office.Excel 库中的导出基类，只含本模块调用的成员。
using System.Data;
using System.IO;
using TortaVia.Office.Excel.NPOI;

namespace TortaVia.Office.Excel
{
    /// <summary>
    /// Excel 导出基类
    /// </summary>
    public abstract class Export
    {
        /// <summary>
        /// 要写入当前表的数据
        /// </summary>
        protected DataTable TableValue { get; set; }

        /// <summary>
        /// NPOI 帮助类
        /// </summary>
        protected Helper Helper { get; } = new Helper();

        /// <summary>
        /// 准备数据
        /// </summary>
        protected abstract bool PrepareData();

        /// <summary>
        /// 从当前表的 A1 起写入 TableValue（含列名）
        /// </summary>
        protected virtual bool WriteData()
        {
            if (TableValue != null)
            {
                Helper.WriteData(TableValue, "A1", true, false);
            }
            return true;
        }

        /// <summary>
        /// 导出到文件；准备或写入失败时返回 false，不生成文件
        /// </summary>
        public bool ExportExcel(string fileName)
        {
            if (!PrepareData() || !WriteData())
            {
                return false;
            }
            using (var stream = File.Create(fileName))
            {
                Helper.Workbook.Write(stream);
            }
            return true;
        }
    }
}
