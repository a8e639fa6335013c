/*
 * Turns the rows of an uploaded spreadsheet into typed form records by checking each cell against
 * the field rules of the form set up for an import target. The constructors only store the
 * caller's context. GetData reads DataInExcel, fetches the rules, fills Columns, runs the
 * inherited CheckData, then maps each row through per-field checks into a JObject that is parsed
 * as T. Problems are added to the inherited Errors list instead of being thrown, and subclasses
 * persist the results through SavaData. Columns is assigned only inside GetData, so GetColomns has
 * nothing to return before GetData has run.
 */
using TortaVia.NetTrmp.Common.BLL;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.Model;
using TortaVia.Office.Excel;
using TortaVia.Utility.Process;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    /// <summary>
    /// 用于Excel导入的基类
    /// </summary>
    public abstract class FormImportBase : Import
    {
        /// <summary>
        /// 列名列表
        /// </summary>
        private List<string> Columns;
        /// <summary>
        /// 导入对象
        /// </summary>
        private string target;
        /// <summary>
        /// 登录名
        /// </summary>
        private string username;
        /// <summary>
        /// 公司Id
        /// </summary>
        private string companyId;
        /// <summary>
        /// 直管范围
        /// </summary>
        private string peopleRange;
        /// <summary>
        ///  业务模块
        /// </summary>
        private string modelCodes;
        /// <summary>
        /// 层级类型
        /// </summary>
        private Guid levelTypeIds;
        /// <summary>
        /// 年份
        /// </summary>
        private int year;
        /// <summary>
        /// 计划类型
        /// </summary>
        private int planType;
        /// <summary>
        /// 模板名称
        /// </summary>
        private string templeteName;

        /// <summary>
        /// 实现存储数据的虚方法
        /// </summary>
        /// <returns></returns>
        protected abstract override bool SavaData();

        /// <summary>
        /// 方法重载
        /// </summary>
        /// <param name="target"></param>
        /// <param name="username"></param>
        /// <param name="companyId"></param>
        /// <param name="peopleRange"></param>
        public FormImportBase(string target, string username, string companyId, string peopleRange)
        {
            this.target = target;
            this.username = username;
            this.companyId = companyId;
            this.peopleRange = peopleRange;
        }

        /// <summary>
        /// 方法重载
        /// </summary>
        /// <param name="target"></param>
        /// <param name="username"></param>
        /// <param name="companyId"></param>
        /// <param name="peopleRange"></param>
        public FormImportBase(string target, string username, string companyId, string peopleRange, string modelCodes, Guid levelTypeIds, int year, int planType, string templeteName) : this(target, username, companyId, peopleRange)
        {
            this.modelCodes = modelCodes;
            this.levelTypeIds = levelTypeIds;
            this.year = year;
            this.planType = planType;
            this.templeteName = templeteName;
        }

        /// <summary>
        /// 获取Excel中的数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected List<T> GetData<T>() where T : CustomerFormBase
        {
            var dt = DataInExcel;
            // -1 marks an error about the whole sheet rather than one of its rows.
            int line = -1;

            if (dt == null || dt.Rows.Count == 0)
            {
                Errors.Add(new ErrorInfo { IntValue = line, ShowMessage = "未找到需要导入的数据" });
                return null;
            }

            string reason;
            Guid editFormId;
            Guid viewFormId;
            // Besides the rules, this call yields the edit and view form ids that are stamped on
            // every record. When it returns null, the reason it gives is reported as is.
            var formRules = ValidateFormData.GetFormRules(target, username, companyId, out editFormId, out viewFormId, out reason);
            if (formRules == null)
            {
                Errors.Add(new ErrorInfo { IntValue = line, ShowMessage = reason });
                return null;
            }

            // Holds the titles of all controls except file uploads and hidden fields, in rule
            // order. These are the column headers the sheet is expected to carry, and GetColomns
            // hands them on.
            Columns = formRules.Children().Where(m => m.Value<string>("type") != "es-cf-file-upload" && m.Value<string>("type") != "hidden").Select(m => m.Value<string>("title")).ToList();

            //表格中如果有未定义的列，或者包含表单中的隐藏元素都将抛出错误
            if (!CheckData())
            {
                Errors.Add(new ErrorInfo { IntValue = line, ShowMessage = "数据验证失败" });
                return null;
            }

            var controls = formRules.Children();

            var results = new List<T>();

            // Rows are numbered from 2 in messages, which matches a sheet whose first line holds
            // the headers.
            int i = 2;
            foreach (DataRow row in dt.Rows)
            {
                var result = new JObject();
                foreach (var ele in controls)
                {
                    if (ele.Value<string>("type") == "es-cf-file-upload" || ele.Value<string>("type") == "hidden")
                    {
                        continue;
                    }

                    var title = ele.Value<string>("title");
                    // The rule's title is the key for the sheet column, and the cell text is
                    // trimmed before any check.
                    var value = row[title].ToString().Trim();
                    var field = ele.Value<string>("field");
                    var type = ele.Value<string>("type");

                    //需要开启关联验证的，就是人、公司选择等字段
                    var checkRelation = "";
                    var needCompany = false;
                    var needPeople = false;

                    // Person and company pickers read a companion column named after their own
                    // title. For example, a people picker titled X reads column "X姓名", and a
                    // company picker titled X reads "X名称".
                    switch (type)
                    {
                        case "es-cf-people-select":
                            checkRelation = title + "姓名";
                            needPeople = true;
                            break;
                        case "es-cf-company-select":
                            needCompany = true;
                            checkRelation = title + "名称";
                            break;
                        case "es-cf-file-upload":
                            continue;
                        default:
                            break;
                    }

                    #region 验证时间

                    // A bad date only records an error. The value still goes on to CheckData and
                    // can still be added to the record.
                    if (type == "datePicker")
                    {
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            DateTime dt1;
                            if (!DateTime.TryParse(value, out dt1))
                            {
                                Errors.Add(new ErrorInfo { IntValue = i, ShowMessage = string.Format("第{0}行【{1}】列时间格式或内容有误；错误内容：{2}", i, title, value) });
                            }
                        }
                    }

                    #endregion

                    #region 验证关联列

                    var checkRelationValue = "";
                    // The companion column is optional; when the sheet lacks it, an empty string
                    // is passed on.
                    if (!string.IsNullOrWhiteSpace(checkRelation) && dt.Columns.Contains(checkRelation))
                    {
                        checkRelationValue = row[checkRelation].ToString();
                    }

                    string msg;
                    // CheckData can replace value through ref, and the range checks and the record
                    // both use the replaced value.
                    if (ValidateFormData.CheckData(ele, checkRelationValue, ref value, out msg))
                    {
                        var props = ele.Value<object>("props");

                        #region 验证公司范围是否在编辑公司内

                        // Skipped when the control's props.range is "unlimit". A cell may name
                        // several companies separated by '|', and each one is looked up on its
                        // own, so "A|B" with B outside the range adds one error.
                        if (needCompany && !string.IsNullOrWhiteSpace(value) && (props as dynamic).range != "unlimit")
                        {
                            foreach (var companyName in value.Split('|'))
                            {
                                var id = Common.BLL.Company.GetValidCompanyId(companyName, this.peopleRange, ref reason);
                                if (string.IsNullOrWhiteSpace(id))
                                {
                                    Errors.Add(new ErrorInfo { IntValue = i, ShowMessage = title + "不存在或者不在您的管辖范围内" });
                                }
                            }
                        }

                        #endregion

                        #region 验证人员是否在编辑范围内

                        // The person's Company must equal peopleRange or start with peopleRange
                        // followed by ':'. With range "01", "01" and "01:05" pass but "011" fails.
                        // A person who is not found adds no error here.
                        if (needPeople)
                        {
                            var p = Common.BLL.People.GetModel(value);
                            if (p != null)
                            {
                                if (p.Company != peopleRange && !p.Company.StartsWith(peopleRange + ":"))
                                {
                                    Errors.Add(new ErrorInfo { IntValue = i, ShowMessage = title + "不在您管辖范围内；" });
                                }
                            }
                        }

                        #endregion

                        // The field is added whenever CheckData passes, even if the date or range
                        // checks above have just recorded errors.
                        result.Add(field, value);
                    }
                    else
                    {
                        Errors.Add(new ErrorInfo { IntValue = i, ShowMessage = msg });
                    }

                    #endregion
                }

                result.Add("EditFormId", editFormId);
                result.Add("ViewFormId", viewFormId);

                // A model is built for every row, including rows that produced errors, so Errors
                // and not the list length shows whether the sheet passed.
                var model = CustomerFormBase.Parse<T>(result.ToString());

                results.Add(model);

                i++;
            }

            return results;
        }

        /// <summary>
        /// 重写获取需要验证的列名列表
        /// </summary>
        /// <returns></returns>
        protected override string[] GetColomns()
        {
            return Columns.ToArray();
        }

        /// <summary>
        /// 显示错误信息
        /// </summary>
        /// <param name="line"></param>
        /// <param name="msg"></param>
        protected void ShowError(int line, string msg)
        {
            // Reports line + 1, so a line of 0 shows as 1, and tags the entry with ErrorCode -1,
            // which GetData's entries leave unset.
            Errors.Add(new ErrorInfo { ErrorCode = -1, IntValue = line + 1, ShowMessage = msg });
        }
    }
}
