/*
 * Seeds the organisations, people and direct-share members from demo.json into the database, then
 * saves a form design and a "contract" usage setting for the demo user. It then asks
 * ValidateFormData for that user's edit-form rules and writes an import template and a company
 * list to xlsx. When a path is given as the first argument, it imports that sheet through
 * ContractImport, prints each record as JSON and exports the records to data.xlsx. The exit code
 * is 1 when no rules are found or the import fails, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.BLL;
using TortaVia.NetTrmp.CustomerForm.Model;

namespace TortaVia.NetTrmp.CustomerForm.Example
{
    /// <summary>
    /// 示例：调用方如何使用本模块的各项功能
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var demo = LoadDemo();
            string user = demo.Value<string>("Username"), company = demo.Value<string>("CompanyId");
            // A missing FormId or UseId key makes the indexer return null, so the ToObject call
            // throws.
            var formId = demo["FormId"].ToObject<Guid>();
            var useId = demo["UseId"].ToObject<Guid>();

            // 保存表单设计并启用，再为 contract 单据和示例直管分享保存使用设置
            var form = new Model.FormInfo { FormId = formId, Name = "合同", Content = demo["Form"].ToString(), Creater = user, CreatTime = DateTime.Now };
            // Checking by FormId first makes a rerun overwrite the saved design rather than insert
            // it a second time.
            if (BLL.FormInfo.Exists(formId))
            {
                BLL.FormInfo.Update(form);
            }
            else
            {
                BLL.FormInfo.Add(form);
            }
            // The model never sets State, so each save writes 0 into that column; Activate runs
            // only after the save.
            BLL.FormInfo.Activate(formId);
            // The DirectShareId is the same id that LoadDemo stamps on every share member.
            // Priority 1 and one form serving both edit and view are fixed here.
            var use = new Model.UseInfo { UseId = useId, DirectShareId = demo["DirectShareId"].ToObject<Guid>(), Priority = 1, TargetName = "contract", EditFormId = formId, ViewFormId = formId, CreatId = user, CreatTime = DateTime.Now };
            if (BLL.UseInfo.Exists(useId))
            {
                BLL.UseInfo.Update(use);
            }
            else
            {
                BLL.UseInfo.Add(use);
            }

            // 导入模板：当前用户对应的编辑表单
            var rules = ValidateFormData.GetFormRules("contract", user, company, out _, out _, out var error);
            if (rules == null)
            {
                // The out error parameter is what GetFormRules reports when it returns null rules.
                Console.WriteLine(error);
                return 1;
            }
            // The rules are wrapped as {"Rules": [...]}, the same shape that FormInfo.Content
            // holds.
            new EditFormExcelTempleteExport(new JObject(new JProperty("Rules", rules)), "01", "contract", "合同").ExportExcel("template.xlsx");
            new ExcelCompanyExport { MaxCompany = "01" }.ExportExcel("companies.xlsx");
            Console.WriteLine("已写出 template.xlsx 和 companies.xlsx");
            // With no argument, only the two files are written and the run ends successfully.
            if (args.Length == 0)
            {
                return 0;
            }

            // 导入填好的表格，再把记录导出
            var import = new ContractImport("contract", user, company, company);
            if (!import.ImportExcel(args[0]))
            {
                foreach (var item in import.Errors)
                {
                    // IntValue is the sheet row that the error refers to.
                    Console.WriteLine($"第{item.IntValue}行：{item.ShowMessage}");
                }
                return 1;
            }
            foreach (var record in import.Records)
            {
                Console.WriteLine(record.ToMergedObject().ToString(Formatting.None));
            }
            // The records that were just imported are written back out through the generic
            // exporter.
            new ExportFormData<CustomerFormBase>("contract", user, company, import.Records).ExportExcel("data.xlsx");
            Console.WriteLine("已写出 data.xlsx");
            return 0;
        }

        /// <summary>
        /// 载入 demo.json 中的机构、人员和直管分享，返回其内容
        /// </summary>
        public static JObject LoadDemo()
        {
            // demo.json is read from the executable's folder, and a missing file throws.
            var demo = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "demo.json")));
            var sharePeople = demo["DirectSharePeople"].ToObject<List<DirectSharePeople>>();
            var shareId = demo["DirectShareId"].ToObject<Guid>();
            // Every member takes the file's top-level DirectShareId, whatever id its own entry
            // carried.
            sharePeople.ForEach(m => m.DirectShareId = shareId);
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                // Dapper runs the statement once for each list item. ON CONFLICT turns a rerun
                // into an update of the name and state.
                conn.Execute("INSERT INTO Company (ID, Name, State) VALUES (@ID, @Name, @State) ON CONFLICT (ID) DO UPDATE SET Name = EXCLUDED.Name, State = EXCLUDED.State", demo["Companies"].ToObject<List<Company>>());
                conn.Execute("INSERT INTO People (Username, Name, Company) VALUES (@Username, @Name, @Company) ON CONFLICT (Username) DO UPDATE SET Name = EXCLUDED.Name, Company = EXCLUDED.Company", demo["People"].ToObject<List<People>>());
                // Members already present are skipped rather than raising a conflict error.
                conn.Execute("INSERT INTO DirectSharePeople (DirectShareId, CompanyId, Username) VALUES (@DirectShareId, @CompanyId, @Username) ON CONFLICT DO NOTHING", sharePeople);
            }
            return demo;
        }
    }

    /// <summary>
    /// 合同导入：保存 GetData 取得的记录
    /// </summary>
    public class ContractImport : FormImportBase
    {
        public ContractImport(string target, string username, string companyId, string peopleRange)
            : base(target, username, companyId, peopleRange)
        {
        }

        /// <summary>
        /// 导入的记录
        /// </summary>
        public List<CustomerFormBase> Records { get; private set; }

        /// <summary>
        /// ImportExcel calls this after the sheet has been read. Records is kept even when errors
        /// occur, but success needs both a list and an empty Errors; for example, one bad row out
        /// of three gives false.
        /// </summary>
        protected override bool SavaData()
        {
            Records = GetData<CustomerFormBase>();
            return Records != null && Errors.Count == 0;
        }
    }
}
