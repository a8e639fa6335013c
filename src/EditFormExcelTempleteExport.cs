/*
 * Turns an edit-form definition into an empty Excel import template. PrepareData reads the form's
 * Rules into TableValue's header columns and records which columns are required. WriteData lets
 * the base class write that table and restyles its header row. It then adds a sheet holding the
 * Descriptions text and, when a company-select field exists, a sheet of active subcompanies. The
 * two overrides share TableValue, Descriptions, CompanyTable and the required-column lists, so
 * PrepareData must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using TortaVia.Office.Excel;
using TortaVia.Office.Excel.NPOI;
using System.Data;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using TortaVia.NetTrmp.CustomerForm.Model;
using TortaVia.NetTrmp.Common.BLL

;
namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    /// <summary>
    /// 编辑表单导出为导入模板
    /// </summary>
    public class EditFormExcelTempleteExport : Office.Excel.Export
    {
        #region 属性
        JObject FormContent { get; set; }
        string BaseCompanyId { get; set; }
        DataTable DescriptTable { get; set; }
        string Descriptions { get; set; }
        DataTable CompanyTable { get; set; }
        Helper NpoiHelper { get; set; }
        string Target { get; set; }
        string Descripts { get; set; }
        string TempleteName { get; set; }
        /// <summary>
        /// Zero-based header positions painted yellow, kept in step with requireColumns; an index
        /// repeats when several validation entries of one rule mark it required, and CustomSort may
        /// replace the whole list.
        /// </summary>
        List<int> requireColumnIndex = new List<int>();
        List<string> requireColumns = new List<string>();
        private static readonly string DescriptSheetName = "说明文档";
        private static readonly string CompanySheetName = "机构编码文档";
        
        #endregion

        #region 构造函数
        public EditFormExcelTempleteExport(JObject formContent,string companyId,string target,string templeteName)
            : base()
        {
            this.FormContent = formContent;
            this.BaseCompanyId = companyId;
            this.Target = target;
            this.TempleteName = templeteName;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 准备表格数据
        /// </summary>
        /// <returns></returns>
        protected override bool PrepareData()
        {
            var validate = FormContent.GetValue("Rules");
            if (validate == null)
                return false;

            var rules = validate.Children().Where(m => m.Value<string>("type") != "hidden")
                .Select(m => new
                {
                    type = m.Value<string>("type"),
                    title = m.Value<string>("title"),
                    description = m.Value<string>("description"),
                    validate = m.Value<JArray>("validate"),
                    options = m.Value<JArray>("options")
                }
                );
            TableValue = new DataTable();

            // Built from every rule, hidden and file-upload ones included, unlike the header
            // columns.
            Descriptions=ValidateFormData.GetValidateInfo(validate.Children());


             // index is the position the next column will get, so extra name columns shift later
             // ones: rules A (required), B (people-select), C (required) give A 0, B 1, B's name
             // column 2, C 3.
             int index = 0;   //黄色区分必填项

             //是否含有备注[避免出现多个备注]
             bool hasRemark = false;


             //表头
             foreach (var rule in rules)
             {
                 var validateInfo = ValidateFormData.GetValidateInfo(rule.validate);
                 var options = ValidateFormData.GetOptions(rule.options, "label");

                //文件上传不需要导入
                 if (rule.type == "es-cf-file-upload") continue;

                 // Any number of rules titled 备注 yield one column, appended after all others; they
                 // never advance index and are never marked required.
                 if (rule.title.Trim() == "备注")
                 {
                     hasRemark = true;
                 }
                 else
                 {
                     // DataTable column names must be unique, so two non-remark rules with the
                     // same title make Columns.Add throw.
                     TableValue.Columns.Add(rule.title);

                     if (validateInfo != null && validateInfo.Count > 0)
                     {
                        foreach (var item in validateInfo)
                        {

                            // Only an explicit true counts; the index recorded is that of the
                            // title column, taken before index advances.
                            if (item.Required.HasValue && item.Required.Value)
                            {
                                requireColumnIndex.Add(index);
                                requireColumns.Add(rule.title);
                            }
                        }
                     }


                     index++;
                    //多加一列导入显示姓名
                    if (rule.type == "es-cf-people-select")
                    {
                        TableValue.Columns.Add(rule.title + "姓名");
                        index++;
                    }
                    else if (rule.type == "es-cf-company-select")
                    {
                        //多加一列导入显示名称
                        TableValue.Columns.Add(rule.title + "名称");
                        // Each company-select field reloads CompanyTable from scratch, so several
                        // such fields still give one company sheet.
                        index++;
                        //获取机构数据
                        GetCompanyData();
                    }
                 }
             }


             if (hasRemark)
             {
                 TableValue.Columns.Add("备注");

             }
            
             return true;
        }


        /// <summary>
        /// 自定义排序
        /// </summary>
        /// <param name="requireColumns"></param>
        /// <returns></returns>
        public virtual List<int> CustomSort(List<string> requireColumns) { return null; }

        /// <summary>
        /// 获取说明文档行
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="validate"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private DataRow GetDescriptRow(string title,string description,ValidateInfo validate,List<string> options)
        {
            // DescriptTable must already carry the columns from SetDescriptTableColumns, since
            // SetField finds them by name; the new row is returned without being added to the
            // table.
            var row = DescriptTable.NewRow();
            row.SetField<string>("字段名称", title);
            row.SetField<string>("字段描述", description);
            row.SetField<string>("可选值", options != null && options.Count > 0 ? string.Join("|", options) : "");
            // A null validate, a null Required and false all give 否; missing lengths below give
            // empty strings, not 0.
            row.SetField<string>("是否必填", validate == null || !validate.Required.HasValue || !validate.Required.Value ? "否" : "是");
            row.SetField<string>("内容长度", validate == null || !validate.Length.HasValue ? "" : validate.Length.Value.ToString());
            row.SetField<string>("最小长度/最小值", validate == null || !validate.MinLength.HasValue ? "" : validate.MinLength.Value.ToString());
            row.SetField<string>("最大长度", validate == null || !validate.MaxLength.HasValue ? "" : validate.MaxLength.Value.ToString());
            
            return row;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <returns></returns>
        protected override bool WriteData() {

            //排序
            List<int> list= this.CustomSort(requireColumns);

            // A null or empty result keeps the indexes from PrepareData; any other list replaces
            // them and is used as header positions as given.
            if(list != null&&list.Count>0)
            {
                requireColumnIndex = list;
            }



            // The sheet calls below need the NPOI Helper type, so the base Helper is cast; a
            // helper of another type leaves NpoiHelper null.
            NpoiHelper = Helper as Helper;
            // The main sheet must be written first, because SetRequiredColor and SetCellAutoWidth
            // work on the header cells of the current sheet.
            if (!base.WriteData())
                return false;
            // Order matters: both this and SetRequiredColor give header cells a new style, so the
            // later yellow one wins on required columns.
            SetCellTitleStyle(TableValue.Columns.Count);
            SetRequiredColor();
            SetCellAutoWidth(TableValue.Columns.Count);

            //写入说明文档
            NpoiHelper.CreatSheet(DescriptSheetName);
            WriteDescriptions();

            //写入机构文档
            if (CompanyTable != null && CompanyTable.Rows.Count > 0)
            {
                // Created only when some company-select field filled CompanyTable;
                // SetCellAutoWidth(2) then sizes its two columns because this sheet is now
                // current.
                NpoiHelper.CreatSheet(CompanySheetName);
                NpoiHelper.WriteData(CompanyTable, "A1", true, true);
                SetCellAutoWidth(2);
            }
            return true;
        }

        /// <summary>
        /// 写入说明文档
        /// </summary>
        private void WriteDescriptions()
        {
                // All of Descriptions goes into the one cell A1; the wrap style below lets its
                // line breaks show inside that cell.
                NpoiHelper.WriteData("A1", Descriptions);

                // Descriptions needs at least one non-empty CRLF-separated line, since First
                // throws on an empty sequence.
                string longestDesc=   Descriptions.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).OrderByDescending(m => m.Length).First();
                int maxLength=Encoding.UTF8.GetBytes(longestDesc).Length;

                ICellStyle cellStyle = NpoiHelper.Workbook.CreateCellStyle();
                cellStyle.WrapText = true;
                NpoiHelper.SetCellStyle("A1", cellStyle);

                // Width is 180 units per UTF-8 byte of the longest line, capped at 255 bytes: ten
                // Chinese characters are 30 bytes and give 5400, and 255 bytes or more give 45900.
                NpoiHelper.SetColWidth("A1",(maxLength>=255?255:maxLength)*180);
        }

        /// <summary>
        /// 设置单元格标题样式
        /// </summary>
        /// <param name="count"></param>
        private void SetCellTitleStyle(int count)
        {
            // Each header cell in row 0, from column 0 to count-1, gets its own new style and bold
            // font.
            for (int i = 0; i < count; i++)
            {
                var cell = NpoiHelper.GetCell(0, i, false);
                var styleCell = NpoiHelper.GetCellStyle();
                styleCell.FillForegroundColor = HSSFColor.LightCornflowerBlue.Index;
                styleCell.FillPattern = FillPattern.SolidForeground;
                var font = NpoiHelper.Workbook.CreateFont();
                font.IsBold = true;
                styleCell.SetFont(font);
                cell.CellStyle = styleCell;
            }
        }

        /// <summary>
        /// 设置单元格自动宽度
        /// </summary>
        /// <param name="colLength"></param>
        private void SetCellAutoWidth(int colLength)
        {
            // Each of the first colLength columns gets its widest cell text in UTF-8 bytes times
            // 180, e.g. 机构名称 is 12 bytes and gives 2160, unless the column was already wider.
            for (int i = 0; i < colLength; i++)
            {
                // Starts from the current width counted in the 180-unit steps written below, so a
                // column never shrinks below it.
                int maxLength = (int)Math.Ceiling(NpoiHelper.WorkSheet.GetColumnWidth(i) / 180);
                // Each row up to LastRowNum needs a cell in column i, since ToString is called on
                // it.
                for (int j = 0; j <= NpoiHelper.WorkSheet.LastRowNum; j++)
                {
                    var row = NpoiHelper.WorkSheet.GetRow(j);
                    var cell = row.GetCell(i);
                    var length = Encoding.UTF8.GetBytes(cell.ToString()).Length;
                    if (maxLength < length)
                    {
                        maxLength = length;
                    }
                }
                NpoiHelper.WorkSheet.SetColumnWidth(i, maxLength * 180);
            }
        }

        /// <summary>
        /// 设置必填项颜色
        /// </summary>
        private void SetRequiredColor()
        {
            // A repeated index restyles the same header cell again, with the same result.
            if (requireColumnIndex.Count > 0)
            {
                foreach (var item in requireColumnIndex)
                {
                    var cell = NpoiHelper.GetCell(0, item, false);
                    var styleCell = NpoiHelper.GetCellStyle();
                    styleCell.FillForegroundColor = HSSFColor.Yellow.Index;
                    styleCell.FillPattern = FillPattern.SolidForeground;
                    cell.CellStyle = styleCell;
                }
            }
        }
        /// <summary>
        /// 设置导出信息内容
        /// </summary>
        private void SetDescriptTableColumns()
        {
            // These names must match the ones GetDescriptRow writes to.
            DescriptTable.Columns.Add("字段名称");
            DescriptTable.Columns.Add("字段描述");
            DescriptTable.Columns.Add("可选值");
            DescriptTable.Columns.Add("是否必填");
            DescriptTable.Columns.Add("内容长度");
            DescriptTable.Columns.Add("最小长度/最小值");
            DescriptTable.Columns.Add("最大长度");
        }
        /// <summary>
        /// 取机构资料
        /// </summary>
        private void GetCompanyData()
        {
            // Only companies whose State is 1 are listed, in the order GetSubCompanies returns
            // them.
            var companies = TortaVia.NetTrmp.Common.BLL.Company.GetSubCompanies(BaseCompanyId, true).AsEnumerable()
                .Where(company => company.State == 1).Select(company => new { companyId = company.ID, companyName = company.Name });

            CompanyTable = new System.Data.DataTable();
            CompanyTable.Columns.Add("机构编码");
            CompanyTable.Columns.Add("机构名称");
            foreach (var item in companies)
            {
                var row = CompanyTable.NewRow();
                row.SetField<string>("机构编码", item.companyId);
                // The name column is filled by GetCompanyNameWithParent, one lookup per company,
                // rather than from the Name selected above.
                row.SetField<string>("机构名称", TortaVia.NetTrmp.Common.BLL.Company.GetCompanyNameWithParent(item.companyId));
                CompanyTable.Rows.Add(row);
            }
        }
        #endregion
    }
}
