/*
 * Tests the Excel round trip for the example contract form. Each test builds a fresh document type
 * bound to its own form and exports an import template. Fill copies that template and adds a data
 * row made from ValidRow, so it must be given a path that Template produced. ContractImport reads
 * the filled file, and ExportFormData writes the stored records back out. All workbooks go to one
 * temp directory and are named after the document type or form id, so tests don't overwrite each
 * other's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using TortaVia.NetTrmp.CustomerForm.BLL;
using TortaVia.NetTrmp.CustomerForm.Example;
using TortaVia.NetTrmp.CustomerForm.Model;
using Xunit;

namespace TortaVia.NetTrmp.CustomerForm.Tests
{
    public class ExcelTests
    {
        private static readonly string Dir = Directory.CreateTempSubdirectory("customerform").FullName;

        /// <summary>
        /// One valid data row keyed by header title, in template column order; values are what a
        /// user types, e.g. 类型 holds the label 采购, and 签约机构 holds the code 01:01:01 while its name
        /// goes in 签约机构名称.
        /// </summary>
        private static readonly Dictionary<string, string> ValidRow = new Dictionary<string, string>
        {
            ["合同名称"] = "采购合同", ["金额"] = "1000", ["类型"] = "采购", ["标签"] = "紧急|保密", ["签订日期"] = "2026-05-01", ["是否生效"] = "1",
            ["经办人"] = "lisi", ["经办人姓名"] = "李四", ["签约机构"] = "01:01:01", ["签约机构名称"] = "上海分公司", ["备注"] = "无"
        };

        private static XSSFWorkbook Open(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return new XSSFWorkbook(stream);
            }
        }

        private static List<string> Rows(ISheet sheet)
        {
            // Joins the cells of every row after the header with a space, e.g. cells 01:01 and
            // 集团/华东公司 give "01:01 集团/华东公司"; each row up to LastRowNum must exist and hold only
            // string cells.
            return Enumerable.Range(1, sheet.LastRowNum).Select(i => string.Join(" ", sheet.GetRow(i).Cells.Select(c => c.StringCellValue))).ToList();
        }

        /// <summary>
        /// 为新的单据类型写出示例表单的导入模板
        /// </summary>
        private static string Template(out string target, out Guid formId)
        {
            target = TestData.NewTarget(out formId);
            // Rules are looked up for the demo user and company, the same pair the import tests
            // pass to ContractImport.
            var rules = ValidateFormData.GetFormRules(target, TestData.User, TestData.Company, out _, out _, out _);
            var path = Path.Combine(Dir, target + ".xlsx");
            Assert.True(new EditFormExcelTempleteExport(new JObject(new JProperty("Rules", rules)), "01", target, "合同").ExportExcel(path));
            return path;
        }

        /// <summary>
        /// 按表头填一行 ValidRow；changes 为 "列=值;…"，不带 "=" 的列改掉表头
        /// </summary>
        private static string Fill(string template, string changes = "")
        {
            var values = new Dictionary<string, string>(ValidRow);
            var renamed = new List<string>();
            // An empty changes string yields no entries; "合同名称=" splits into two parts and sets an
            // empty value, while "金额" has no "=" and marks that header for renaming.
            foreach (var change in changes.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = change.Split('=');
                if (parts.Length == 2) values[parts[0]] = parts[1]; else renamed.Add(change);
            }
            var book = Open(template);
            var sheet = book.GetSheetAt(0);
            var row = sheet.CreateRow(1);
            foreach (var cell in sheet.GetRow(0).Cells)
            {
                // The value is looked up by the header text before any renaming, so every header
                // must be a ValidRow key.
                row.CreateCell(cell.ColumnIndex).SetCellValue(values[cell.StringCellValue]);
                // Appending X, e.g. turning 金额 into 金额X, leaves the file without that column,
                // which the importer reports as missing.
                if (renamed.Contains(cell.StringCellValue)) cell.SetCellValue(cell.StringCellValue + "X");
            }
            var path = template.Replace(".xlsx", "-filled.xlsx");
            using (var stream = File.Create(path))
            {
                book.Write(stream);
            }
            return path;
        }

        [Fact]
        public void Template_HasColumnsStylesAndSheets()
        {
            var book = Open(Template(out _, out _));
            var header = book.GetSheetAt(0).GetRow(0);
            Assert.Equal(ValidRow.Keys, header.Cells.Select(c => c.StringCellValue));
            // Columns 0, 1, 6 and 8 are 合同名称, 金额, 经办人 and 签约机构, the required fields; they are
            // yellow and the rest are light cornflower blue.
            var required = new[] { 0, 1, 6, 8 };
            Assert.All(header.Cells, c => Assert.Equal(required.Contains(c.ColumnIndex) ? HSSFColor.Yellow.Index : HSSFColor.LightCornflowerBlue.Index, c.CellStyle.FillForegroundColor));
            // The instructions sheet holds the GetValidateInfo text in a single cell, with LF
            // where the text has CRLF.
            Assert.Equal(ValidateFormData.GetValidateInfo(TestData.Demo["Form"]["Rules"].Children()).Replace("\r\n", "\n"), book.GetSheet("说明文档").GetRow(0).GetCell(0).StringCellValue);
            // 01:02 is listed too, so this sheet is not limited to the user's company 01:01.
            Assert.Equal(new[] { "01 集团", "01:01 集团/华东公司", "01:01:01 集团/华东公司/上海分公司", "01:02 集团/华南公司" }, Rows(book.GetSheet("机构编码文档")));
        }

        [Fact]
        public void Import_MapsValuesAndExportWritesThemBack()
        {
            var template = Template(out var target, out var formId);
            var import = new ContractImport(target, TestData.User, TestData.Company, TestData.Company);
            Assert.True(import.ImportExcel(Fill(template)), string.Join(";", import.Errors.Select(e => e.ShowMessage)));
            var record = Assert.Single(import.Records).ToMergedObject();
            // Labels are stored as option values: 采购 becomes buy, and the checkbox text 紧急|保密
            // becomes urgent|secret.
            Assert.Equal("buy", (string)record["kind"]);
            Assert.Equal("urgent|secret", (string)record["tags"]);
            Assert.Equal("2026-05-01", (string)record["signDate"]);
            Assert.Equal(formId, (Guid)record["EditFormId"]);
            Assert.Equal(formId, (Guid)record["ViewFormId"]);

            var data = Path.Combine(Dir, target + "-data.xlsx");
            Assert.True(new ExportFormData<CustomerFormBase>(target, TestData.User, TestData.Company, import.Records).ExportExcel(data));
            var sheet = Open(data).GetSheetAt(0);
            var values = sheet.GetRow(0).Cells.ToDictionary(c => c.StringCellValue, c => sheet.GetRow(1).GetCell(c.ColumnIndex).StringCellValue);
            // Export turns stored values back into readable text: 1 into 是, the id lisi into the
            // name 李四, and the code 01:01:01 into 上海分公司.
            Assert.Equal(("采购", "紧急|保密", "是", "李四", "上海分公司", "2026-05-01"), (values["类型"], values["标签"], values["是否生效"], values["经办人"], values["签约机构"], values["签订日期"]));
        }

        [Theory]
        [InlineData("合同名称=", 2, "请输入合同名称")]
        [InlineData("签订日期=2026-13-45", 2, "第2行【签订日期】列时间格式或内容有误")]
        [InlineData("类型=租赁", 2, "且值必须在采购 | 销售中选择")]
        [InlineData("经办人=nobody", 2, "人员表中不存在经办人'nobody'的数据")]
        [InlineData("经办人=wangwu;经办人姓名=王五", 2, "经办人不在您管辖范围内")]
        [InlineData("签约机构=01:02;签约机构名称=华南公司", 2, "签约机构不存在或者不在您的管辖范围内")]
        [InlineData("金额", -1, "缺少【金额】列")]
        public void Import_ReportsError(string changes, int line, string message)
        {
            var template = Template(out var target, out _);
            var import = new ContractImport(target, TestData.User, TestData.Company, TestData.Company);
            Assert.False(import.ImportExcel(Fill(template, changes)));
            Assert.Contains(import.Errors, e => e.IntValue == line && e.ShowMessage.Contains(message));
        }

        [Fact]
        public void ExportFormData_WritesTwentyFourHourTimeAndRemovedOptionAsEmpty()
        {
            var form = JObject.Parse("{'Rules':[{'type':'select','field':'when','title':'时间','options':[{'label':'无','value':'none'}]},{'type':'checkbox','field':'tags','title':'标签','options':[{'label':'紧急','value':'urgent'}]}]}");
            // The returned document type goes unused; the export gets an empty one, so the form is
            // reached only through the record's EditFormId.
            TestData.NewTarget(out var formId, form);
            var record = new CustomerFormBase { EditFormId = formId };
            record.Fields["when"] = new DateTime(2026, 5, 1, 14, 5, 0);
            // "gone" is not among the options and is written as an empty item, so the cell reads
            // 紧急| with a trailing separator.
            record.Fields["tags"] = new JArray("urgent", "gone");
            var path = Path.Combine(Dir, formId + ".xlsx");
            Assert.True(new ExportFormData<CustomerFormBase>("", TestData.User, TestData.Company, new List<CustomerFormBase> { record }).ExportExcel(path));
            Assert.Equal(new[] { "2026-05-01 14:05:00 紧急|" }, Rows(Open(path).GetSheetAt(0)));
        }

        [Fact]
        public void ExcelCompanyExport_WritesCompanySheet()
        {
            _ = TestData.Demo;
            var path = Path.Combine(Dir, "companies.xlsx");
            // MaxCompany 01:01 keeps that company and its descendants, so 01 and 01:02 are left
            // out.
            Assert.True(new ExcelCompanyExport { MaxCompany = "01:01" }.ExportExcel(path));
            Assert.Equal(new[] { "01:01 集团/华东公司", "01:01:01 集团/华东公司/上海分公司" }, Rows(Open(path).GetSheet("机构参照表")));
        }
    }
}
