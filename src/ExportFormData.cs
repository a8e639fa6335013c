/*
 * Exports a list of form data items of type T to an Excel table whose columns come from edit-form
 * rules. The constructor loads one or more rule sets, and PrepareData merges their fields into one
 * column list. PrepareData then turns each item's merged JSON object into a row, mapping option
 * values to labels and some field types to display text. Every cell is written as a string into
 * TableValue, and WriteExtendData lets a subclass add to it before PrepareData returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TortaVia.Office.Excel;
using TortaVia.NetTrmp.CustomerForm.Model;
using TortaVia.NetTrmp.Common.BLL;
using System.Data;
using Newtonsoft.Json.Linq;
using Excel = TortaVia.Office.Excel;

namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    /// <summary>
    /// 导出表单数据基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ExportFormData<T> : Excel.Export
        where T:CustomerFormBase
    {
        List<T> ExportDataList = new List<T>();
        List<JToken> FormRules = new List<JToken>();

        public ExportFormData(string target,string username,string companyId, List<T> dataList)
            : base()
        {
            this.ExportDataList = dataList;

            // Only the first item is checked: an empty list or a first item without EditFormId
            // looks the rules up by target, user and company; otherwise each distinct non-empty
            // EditFormId is loaded. A null result is skipped either way, and errorMsg is not read.
            if (dataList.Count == 0 || dataList[0].EditFormId == Guid.Empty)
            {
                Guid editFormId;
                Guid viewFormId;
                string errorMsg;
                var rules = ValidateFormData.GetFormRules(target, username,companyId, out editFormId, out viewFormId, out errorMsg);
                if (rules != null)
                {
                    FormRules.Add(rules);
                }
            }
            else
            {
                var formIds = dataList.Select(m => m.EditFormId).Distinct();
                foreach (var item in formIds)
                {
                    if (item != Guid.Empty)
                    {
                        string errorMsg;
                        var rules = ValidateFormData.GetFormRules(item, out errorMsg);
                        if (rules != null)
                        {
                            FormRules.Add(rules);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 准备表格数据
        /// </summary>
        /// <returns></returns>
        protected override bool PrepareData()
        {
            // When no rule set was found, for instance every lookup returning null, no table is
            // built.
            if (FormRules.Count == 0)
                return false;

            //获取所有层级表单列
            List<FormConfigInfo> columnInfo = new List<FormConfigInfo>();
            foreach (var item in FormRules)
            {
                var columnInfoList=
                    item.Children().Select(
                m => new FormConfigInfo
                {
                    title = m.Value<string>("title"),
                    field = m.Value<string>("field"),
                    type = m.Value<string>("type"),
                    options = m.Value<JArray>("options")
                }).ToList();

                // Columns are merged by field across rule sets: the first rule set holding a field
                // fixes its title, type and options, and later duplicates are dropped.
                foreach(var columnInfoItem in columnInfoList)
                {
                    if(!columnInfo.Exists(m=>m.field==columnInfoItem.field))
                    {
                         columnInfo.Add(columnInfoItem);
                    }               
                }
            }
           
            // File-upload fields get no header; two kept fields sharing a title make Columns.Add
            // throw, since DataTable column names must be unique.
            var title = columnInfo.Where(m => m.type != "es-cf-file-upload").Select(m => m.title);

            TableValue = new DataTable();
            foreach (var item in title)
            {
                TableValue.Columns.Add(item);
            }
            foreach (var item in ExportDataList)
            {
                var obj = item.ToMergedObject();
                DataRow row = TableValue.NewRow();
                foreach (var column in columnInfo)
                {
                    // A field missing from the merged object, or whose title has no column, leaves
                    // that cell empty.
                    if (obj.ContainsKey(column.field) && TableValue.Columns.Contains(column.title))
                    {
                        var value = obj.GetValue(column.field);
                        // Stored values of fields with options are turned into option labels; the
                        // branches ending in continue skip both the type switch below and the
                        // final SetField.
                        if (column.options != null)
                        {
                            var options = column.options.Children();

                            var listOptions = new JArray();
                            if (options.Count() > 0)
                            {
                                string[] valueList;
                                switch (value.Type)
                                {

                                    // Null and the other unhandled token types fall through to the
                                    // type switch with the raw value.
                                    case JTokenType.Null:
                                        break;


                                    case JTokenType.Array:
                                        // Each array item is matched on the option's value text;
                                        // an empty array gives no labels and falls back to joining
                                        // the raw value.
                                        foreach (var i in value)
                                        {
                                            // An item with no matching option value yields an
                                            // empty label, as in the single-value branch below.
                                            var option = options.FirstOrDefault(m => m.Value<string>("value") == i.ToString());
                                            listOptions.Add(option == null ? null : option.Value<string>("label"));
                                        }
                                        if (listOptions.Count > 0)
                                        {
                                            row.SetField<string>(column.title, string.Join("|", listOptions));
                                        }
                                        else
                                        {
                                            row.SetField<string>(column.title, string.Join("|", value));
                                        }
                                        continue;


                                    case JTokenType.Integer:
                                    case JTokenType.Boolean:
                                    case JTokenType.Float:
                                    case JTokenType.String:
                                    case JTokenType.Guid:
                                    case JTokenType.TimeSpan:
                                    case JTokenType.Uri:
                                        // Scalars are read as |-separated value lists: with
                                        // options 1→A and 2→B, "1|2" becomes "A|B" and "1|3"
                                        // becomes "A|" because 3 has no label; empty pieces are
                                        // skipped.
                                        valueList = value.ToString().Split('|');
                                        foreach (var i in valueList)
                                        {
                                            if (i.Length > 0)
                                            {
                                                var option = options.Where(m => m.Value<string>("value") == i).FirstOrDefault();
                                                listOptions.Add(option == null ? null : option.Value<string>("label"));
                                            }
                                        }
                                        if (listOptions.Count > 0)
                                        {
                                            row.SetField<string>(column.title, string.Join("|", listOptions));
                                        }
                                        else
                                        {
                                            row.SetField<string>(column.title, string.Join("|", value));
                                        }
                                        continue;
                                    case JTokenType.Date:
                                        // Dates are written as year-month-day and
                                        // hours:minutes:seconds in 24-hour form.
                                        row.SetField<string>(column.title, value.ToObject<DateTime>().ToString("yyyy-MM-dd HH:mm:ss"));
                                        continue;
                                    case JTokenType.Property:
                                    case JTokenType.Undefined:
                                    case JTokenType.Constructor:
                                    case JTokenType.Comment:
                                    case JTokenType.Object:
                                    case JTokenType.Raw:
                                        break;


                                    case JTokenType.Bytes:
                                        break;
                                    default:
                                        break;
                                }
                            }

                        }


                        // Conversions by field type, for values the options step did not already
                        // write; type must not be null because of ToLower.
                        switch (column.type.ToLower())
                        {
                            case "es-cf-people-select":
                                // Usernames and company ids are replaced by display names, looked
                                // up once per cell.
                                value = People.GetPeopleNameByUsername(value.ToString());
                                break;
                            case "es-cf-company-select":
                                value = Company.GetCompanyNameByID(value.ToString());
                                break;
                            case "es-cf-file-upload":
                                // continue skips the SetField below, so a file-upload value is
                                // never written.
                                continue;
                            case "switch":
                                // Only the exact texts 1 and 0 are mapped to 是 and 否; any other
                                // switch value is written as it is.
                                if (value.ToString() == "1")
                                {
                                    value = "是";
                                }
                                else if (value.ToString()=="0")
                                {
                                    value = "否";
                                }
                                break;
                            case "cascader":
                                // Array values are joined: cascader parts with commas, date ranges
                                // with 至 between start and end, slider ranges with a hyphen, e.g.
                                // [10, 20] gives 10-20.
                                if (value.Type == JTokenType.Array)
                                {
                                    value = String.Join(",", value.ToList());
                                }
                                break;
                            case "datepicker":
                                if (value.Type == JTokenType.Array)
                                {
                                    value = String.Join("至", value.ToList());
                                }
                                break;
                            case "slider":
                                if (value.Type == JTokenType.Array)
                                {
                                    value = String.Join("-", value.ToList());
                                }
                                break;
                            default:
                                break;
                        }

                        row.SetField<string>(column.title, value.ToString());
                    }
                }
                // Each data item yields exactly one row, even when none of its fields matched a
                // column.
                TableValue.Rows.Add(row);
            }


            // The hook's result becomes PrepareData's result, so a subclass can extend TableValue
            // after the rows are built or return false.
            return WriteExtendData();
        }

        /// <summary>
        /// 是否写入扩展数据
        /// </summary>
        /// <returns></returns>
        protected virtual bool WriteExtendData()
        {
            // The default adds nothing and reports success.
            return true;
        }


    }
}
