/*
 * Exports an organisation reference workbook: PrepareData builds nothing, and WriteData lets the
 * base class write its sheet, then adds a sheet named 机构参照表 listing the active subcompanies of
 * MaxCompany by code and name.
 */
using System.Data;
using System.Linq;
using TortaVia.NetTrmp.Common.BLL;
using NPOI.SS.UserModel;
using TortaVia.Office.Excel.NPOI;
using Excel = TortaVia.Office.Excel;
namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    //机构导出
    public class ExcelCompanyExport : TortaVia.Office.Excel.Export
    {

        /// <summary>
        /// Root company id; set it before the export runs, as WriteData reads it for the subcompany
        /// lookup.
        /// </summary>
        public string MaxCompany { get; set; }


        /// <summary>
        /// 构造函数
        /// </summary>
        public ExcelCompanyExport()
            : base()
        {
        }

        /// <summary>
        /// 准备表格数据
        /// </summary>
        /// <returns></returns>
        protected override bool PrepareData()
        {
            return true;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <returns></returns>
        protected override bool WriteData()
        {

            // If the base write fails, no reference sheet is added.
            if (!base.WriteData())
                return false;

            //写入机构文档
            var npoiHelper = this.Helper as Helper;

            // Only companies whose State is 1 are kept; the name column is filled by
            // GetCompanyNameWithParent per id, not from the selected Name.
            var companies = TortaVia.NetTrmp.Common.BLL.Company.GetSubCompanies(MaxCompany, true).AsEnumerable()
              .Where(company => company.State == 1).Select(company => new { companyId = company.ID, companyName = company.Name });

            System.Data.DataTable CompanyTable = new System.Data.DataTable();
            CompanyTable.Columns.Add("机构编码");
            CompanyTable.Columns.Add("机构名称");
            foreach (var item in companies)
            {
                var row = CompanyTable.NewRow();
                row.SetField<string>("机构编码", item.companyId);
                row.SetField<string>("机构名称", TortaVia.NetTrmp.Common.BLL.Company.GetCompanyNameWithParent(item.companyId));
                CompanyTable.Rows.Add(row);
            }

            npoiHelper.CreatSheet("机构参照表");
            npoiHelper.WriteData(CompanyTable, "A1", true, true);               


            return true;
        }
    }
}
