/*
 * Loads a form's rule list from its stored JSON configuration, checks one submitted string value
 * against one rule, and builds readable fill-in instructions from a rule list. GetFormRules
 * resolves a target to its edit form and returns that form's Rules token, each element of which is
 * a rule object. CheckData and the instruction builder turn each rule into a FormConfigInfo
 * through GetFormFonfig and into ValidateInfo entries through GetValidateInfo. CheckData applies
 * the validate entries in order, then option-label membership, then person or organization lookups
 * through cached models, and rewrites the value by ref, replacing chosen option labels with option
 * values. The instruction text describes the same length, range, enum and option constraints that
 * CheckData enforces.
 */
using TortaVia.Cache;
using TortaVia.NetTrmp.CustomerForm.Model;
using TortaVia.NetTrmp.Common.BLL;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    /// <summary>
    /// 验证表单数据
    /// </summary>
    public class ValidateFormData
    {
        /// <summary>
        /// 获取表单规则 编辑表单，查看表单
        /// </summary>
        /// <param name="target"></param>
        /// <param name="username"></param>
        /// <param name="companyId"></param>
        /// <param name="editFormId"></param>
        /// <param name="viewFormId"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static JToken GetFormRules(string target, string username, string companyId, out Guid editFormId, out Guid viewFormId, out string errorMsg)
        {
            // Resolves the target for this user and company to a model holding the ids of an edit
            // form and a view form; only the edit form's rules are loaded, while both ids are
            // handed back to the caller.
            var modelForTarget = UseInfo.GetModelForTarget(target, username, companyId);
            if (modelForTarget == null)
            {
                errorMsg = "未找到对应的表单";
                // On a miss both out ids get fresh random Guids, which match no stored form, so
                // callers must test the null result or errorMsg rather than the ids.
                editFormId = Guid.NewGuid();
                viewFormId = Guid.NewGuid();
                return null;
            }
            editFormId = modelForTarget.EditFormId;
            viewFormId = modelForTarget.ViewFormId;
            // errorMsg comes from the overload, which sets it to empty on success.
            return GetFormRules(modelForTarget.EditFormId, out errorMsg);
        }
        /// <summary>
        /// 获取表单规则
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public static JToken GetFormRules(Guid formId, out string errorMsg)
        {
            var modelFormInfo = FormInfo.GetModel(formId);
            if (modelFormInfo == null)
            {
                errorMsg = "未找到对应的表单信息";
                return null;
            }
            // Content is the form's JSON configuration; the rules are its top-level Rules
            // property, returned as a JToken so callers can iterate the rule objects.
            var jObj = JObject.Parse(modelFormInfo.Content);
            if (jObj == null)
            {
                errorMsg = "表单配置错误";
                return null;
            }
            // An absent Rules property yields null here and is reported as a configuration error.
            var jRules = jObj.GetValue("Rules");
            if (jRules == null)
            {
                errorMsg = "表单配置错误";
                return null;
            }
            errorMsg = "";
            return jRules;
        }
        /// <summary>
        /// 检查数据
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="checkValue"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static bool CheckData(JToken rule,string checkValue,ref string value, out string errorMsg)
        {
            // The rule token is flattened into title, type, options, props and validate; type is
            // lower-cased in the comparisons below, so it matches case-insensitively there.
            var formRules = GetFormFonfig(rule);
            // An absent validate array gives an empty list, so only the option and lookup checks
            // further down apply.
            var validateObj = GetValidateInfo(formRules.validate);
            if (validateObj != null && validateObj.Count>0)
            {
                // Entries are checked in array order and the first failing check of the first
                // failing entry ends the call, so its message is the one reported.
                foreach (var obj in validateObj)
                {
                    if (obj != null)
                    {
                        // A required failure returns the entry's own Message; every other failure
                        // builds its message from the field title.
                        if (obj.Required.HasValue && obj.Required.Value && string.IsNullOrEmpty(value))
                        {
                            errorMsg = obj.Message;
                            return false;
                        }
                        // Since IsNullOrWhiteSpace also holds for an empty string, an entry with
                        // WhiteSpace set rejects an empty value too, even when Required is not
                        // set.
                        if (obj.WhiteSpace.HasValue && obj.WhiteSpace.Value && string.IsNullOrWhiteSpace(value))
                        {
                            errorMsg = formRules.title + "不能全是空格组成";
                            return false;
                        }
                        // For number inputs Length, MaxLength and MinLength bound the parsed
                        // numeric value instead of the text length, and a blank value skips these
                        // checks.
                        if(formRules.type.ToLower()== "inputnumber")
                        {
                            if(!string.IsNullOrWhiteSpace(value))
                            {
                                decimal valueDec = 0.0m;
                                if (!decimal.TryParse(value, out valueDec))
                                {
                                    errorMsg = formRules.title + "的值必须为数字";
                                    return false;
                                }
                                // Length demands an exact value: with Length 5, "5.0" parses to
                                // 5.0m and passes, while "6" fails.
                                if (obj.Length.HasValue && obj.Length.Value != valueDec)
                                {
                                    errorMsg = string.Format("{0}的值必须为{1}", formRules.title, obj.Length.Value);
                                    return false;
                                }
                                // The bounds are inclusive: with MaxLength 100, "100" passes and
                                // "100.5" fails.
                                if (obj.MaxLength.HasValue && obj.MaxLength < valueDec)
                                {
                                    errorMsg = string.Format("{0}的值不能超过{1}",formRules.title, obj.MaxLength.Value);
                                    return false;
                                }
                                if (obj.MinLength.HasValue && obj.MinLength > valueDec)
                                {
                                    errorMsg = string.Format("{0}的值不能低于{1}", formRules.title, obj.MinLength.Value);
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // For other types the counts are taken on the trimmed value, so
                            // surrounding spaces don't count: with MaxLength 5, " abcde " has
                            // length 5 and passes.
                            if (obj.Length.HasValue && obj.Length.Value != value.Trim().Length)
                            {
                                errorMsg = string.Format("{0}长度必须为{1}位", formRules.title, obj.Length.Value);
                                return false;
                            }
                            if (obj.MaxLength.HasValue && obj.MaxLength < value.Trim().Length)
                            {
                                errorMsg = string.Format("{0}长度不能超过{1}位",formRules.title, obj.MaxLength.Value);
                                return false;
                            }
                            if (obj.MinLength.HasValue && obj.MinLength > value.Trim().Length)
                            {
                                errorMsg = string.Format("{0}长度不能低于{1}位", formRules.title, obj.MinLength.Value);
                                return false;
                            }
                        }

                        // Blank values skip the pattern. Regex.IsMatch succeeds when any part of
                        // the trimmed value matches, so a pattern needs ^ and $ anchors to
                        // constrain the whole value.
                        if (!string.IsNullOrWhiteSpace(obj.Pattern)&&!string.IsNullOrWhiteSpace(value))
                        {
                            var regex = new Regex(obj.Pattern.Trim());
                            if (!regex.IsMatch(value.Trim()))
                            {
                                errorMsg = formRules.title + "格式不符合规范";
                                return false;
                            }
                        }
                        // The EnumType list is split on commas and each item trimmed, but the
                        // value is compared untrimmed and case-sensitively, so with EnumType "A,
                        // B" the value "B" passes and " b" fails.
                        if (!string.IsNullOrWhiteSpace(obj.Type) && obj.Type.ToLower()=="enum")
                        {
                            // The value must be one of the comma-separated items; an empty value
                            // passes, since Required decides emptiness.
                            if (!string.IsNullOrEmpty(value) && !obj.EnumType.Split(',').Select(m => m.Trim()).Contains(value))
                            {
                                errorMsg = formRules.title + "的值必须为" + obj.EnumType + "中的一个";
                                return false;
                            }
                        }
                    }
                }
            }
            // Option labels come from each option's label; any field with options, whatever its
            // type, must take its value from them.
            var optionLabels = GetOptions(formRules.options);
            if (optionLabels.Count>0)
            {
                // A field is multi-select when it is a checkbox or a select whose props.mode is
                // multiple or tags; every other option field is single-select, which decides the
                // messages and the mapping below.
                var bMutiple = false;
                var tipText = "";
                if (formRules.type.ToLower() == "checkbox")
                {
                    bMutiple = true;
                    tipText = "多选";
                }
                else if (formRules.type.ToLower() == "select")
                {
                    if (formRules.props?.Value<string>("mode")?.ToLower() == "multiple" || formRules.props?.Value<string>("mode")?.ToLower() == "tags")
                    {
                        bMutiple = true;
                        tipText = "多选";
                    }
                    else
                    {
                        tipText = "单选";
                    }
                }
                else
                {
                    tipText = "单选";
                }
                // Choices are separated by '|' and empty pieces are dropped, so an empty value
                // yields no pieces and passes the membership test, since All is true on an empty
                // sequence.
                var valueArray = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // Each piece must equal some label after trimming and lower-casing both: with
                // labels "Red" and "Blue", "red | BLUE" passes.
                if (!valueArray.All(m => optionLabels.Any(n => n.ToLower().Trim() == m.ToLower().Trim())))
                {
                    errorMsg = formRules.title + "为" + tipText + ", 且值必须在" + string.Join(" | ", optionLabels) + "中选择";
                    return false;
                }
                var optionItems = formRules.options.Children();
                if (bMutiple)
                {
                    // Each chosen label is replaced by its option's value; two pieces naming the
                    // same option, such as "Red|red", map to the same value and are rejected as a
                    // repeat.
                    var valueResetArray = new List<string>();
                    foreach (var valueItem in valueArray)
                    {
                        if (formRules.options != null)
                        {
                            if (optionItems.Count() > 0)
                            {
                                // Labels compare as in the membership test above: trimmed, case aside.
                                JToken selectedOption = optionItems.FirstOrDefault(optionItem => optionItem.Value<string>("label").ToLower().Trim() == valueItem.ToLower().Trim());
                                if (selectedOption != null)
                                {
                                    string guid = selectedOption.Value<string>("value");
                                    if (valueResetArray.Contains(guid))
                                    {
                                        errorMsg = formRules.title + "为" + tipText + ",值必须为" + string.Join("|", optionLabels) + "中的一个或多个,且不可重复";
                                        return false;
                                    }
                                    else
                                    {
                                        valueResetArray.Add(guid);
                                    }
                                    
                                }
                            }
                        }
                    }
                    // The ref value now holds option values, e.g. "g1|g2" for "Red|Blue" when
                    // those are their values; with no pieces it becomes empty.
                    value = string.Join("|", valueResetArray);
                }
                else
                {
                    // Single-select accepts at most one piece.
                    if (valueArray.Count() >=2)
                    {
                        errorMsg = formRules.title + "为" + tipText + ", 且值必须在" + string.Join(" | ", optionLabels) + "中选择,只能选择一个";
                        return false;
                    }
                    // The single label is swapped for its option value only when that value is
                    // non-blank; otherwise, and for an empty value, the caller's value stays as it
                    // was.
                    if (valueArray.Count() > 0 && optionItems.Count() > 0)
                    {
                        JToken selectedOption = optionItems.FirstOrDefault(optionItem => optionItem.Value<string>("label").ToLower().Trim() == valueArray[0].ToLower().Trim());
                        if (selectedOption != null)
                        {
                            string guid = selectedOption.Value<string>("value");
                            if (!string.IsNullOrWhiteSpace(guid))
                            {
                                value = guid;
                            }
                        }
                    }
                }
            }
            // The type-specific lookups run last and see the value as rewritten above; types other
            // than the two selects succeed here.
            switch (formRules.type.ToLower())
            {
                case "es-cf-people-select":
                    // The person lookup runs only when the rule has validate entries and a value
                    // is given (Required decides emptiness), and checkValue, when given, must
                    // equal the found person's Name exactly after trimming checkValue.
                    if (validateObj != null && validateObj.Count > 0 && !string.IsNullOrEmpty(value))
                    {
                        var recordObj = TortaVia.NetTrmp.Common.BLL.People.GetModelByCache(value);
                        if (recordObj == null)
                        {
                            errorMsg = "人员表中不存在" + formRules.title+"'"+value+"'"+"的数据";
                            return false;
                        }
                        if (!string.IsNullOrWhiteSpace(checkValue) && recordObj.Name != checkValue.Trim())
                        {
                            errorMsg = formRules.title + "的值'" + value + "'与" + formRules.title+"姓名的值'"+checkValue+"'" + "不对应";
                            return false;
                        }
                    }
                    errorMsg = "";
                    return true;
                case "es-cf-company-select":
                    //找到所有的机构编码，然后调用公共接口获取机构信息
                    if (validateObj != null && validateObj.Count > 0 && validateObj[0].Required.GetValueOrDefault())
                    {
                        // This check runs only when the first validate entry is Required; the
                        // value is split on '|' without dropping empty segments, so each segment,
                        // empty ones included, is looked up, and the message quotes the whole
                        // value.
                        var orgCodes = value.Split('|');
                        foreach (var orgCode in orgCodes)
                        {
                            var recordObj = TortaVia.NetTrmp.Common.BLL.Company.GetModelByCache(orgCode);
                            if (recordObj == null)
                            {
                                errorMsg = "机构表中不存在" + formRules.title + "'"+value+"'" +"的数据";
                                return false;
                            }
                        }
                    }
                    errorMsg = "";
                    return true;
                default:
                    errorMsg = "";
                    return true;
            }
        }
        #region 解析Json

        /// <summary>
        /// 获取Options
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public static List<string> GetOptions(JArray options,string keyName="label")
        {
            // Always returns a list, empty when options is null or has no children; an option
            // lacking the key contributes a null entry. The default key is label, which the
            // membership checks use.
            List<string> result = new List<string>();
            if (options != null)
            {
                var optionsChildren = options.Children();
                if (optionsChildren.Count() > 0)
                {
                    result = optionsChildren.Select(option => option.Value<string>(keyName)).ToList();
                }
            }
            return result;
        }
        /// <summary>
        /// 获取校验对象
        /// </summary>
        /// <param name="validate"></param>
        /// <returns></returns>
        public static List<ValidateInfo> GetValidateInfo(JArray validate)
        {
            // The validate array is round-tripped through its JSON text into ValidateInfo objects;
            // a null array yields an empty list, and a null element deserializes to a null entry,
            // which callers skip.
            List<ValidateInfo> result = new List<ValidateInfo>();
            if (validate != null)
            {
                result = JsonConvert.DeserializeObject<List<ValidateInfo>>(validate.ToString());
            }
            return result;
        }
        /// <summary>
        /// 生成各项的填写说明
        /// </summary>
        /// <param name="rules"></param>
        /// <returns></returns>
        public static string GetValidateInfo(IEnumerable<JToken> rules)
        {
            // requiredResult collects titles for the header line and checkInfoResult one line per
            // listed item; i numbers the items and also advances for the extra name items added
            // for person and organization selects.
            List<string> requiredResult = new List<string>();
            List<string> checkInfoResult = new List<string>();
            var i = 1;
            foreach (var item in rules)
            {
                // 获取规则
                FormConfigInfo formRules = GetFormFonfig(item);
                // Hidden fields and file uploads get no instruction line and no number; this
                // comparison is case-sensitive, unlike the lower-cased checks below.
                if (formRules.type == "hidden" || formRules.type== "es-cf-file-upload")
                {
                    continue;
                }
                StringBuilder checkInfo = new StringBuilder();
                checkInfo.Append($"{i++}.{formRules.title}: ");
                var validateObj = GetValidateInfo(formRules.validate);
                if (validateObj != null && validateObj.Count>0)
                {
                    foreach(var validateItem in validateObj)
                    {
                        if (validateItem != null)
                        {
                            // Each validate entry appends its own required or optional phrase, and
                            // a required entry adds the title to the header list once per such
                            // entry.
                            if (validateItem.Required.HasValue&& validateItem.Required.Value) {
                                switch (formRules.type)
                                {
                                    case "es-cf-people-select":
                                        checkInfo.Append("必填, 企业工号");
                                        break;
                                    case "es-cf-company-select":
                                        checkInfo.Append("必填, 机构编码");
                                        break;
                                    default:
                                        checkInfo.Append("必填, ");
                                        break;
                                }
                                requiredResult.Add(formRules.title);
                            }
                            else
                            {
                                checkInfo.Append("非必填, ");
                            }
                            // As in CheckData, number inputs read the limits as values and other
                            // types as character counts; a text field titled Name, first in the
                            // list, with a required entry and MaxLength 10 gives "1.Name: 必填,
                            // 不能超过10位字符, ".
                            if (formRules.type.ToLower() == "inputnumber")
                            {
                                if (validateItem.Length.HasValue)
                                {
                                    checkInfo.Append($"值必须为{validateItem.Length.Value}, ");
                                }
                                if (validateItem.MaxLength.HasValue)
                                {
                                    checkInfo.Append($"最大值为{validateItem.MaxLength.Value}, ");
                                }
                                if (validateItem.MinLength.HasValue)
                                {
                                    checkInfo.Append($"最小值为{validateItem.MinLength.Value}, ");
                                }
                            }
                            else
                            {
                                if (validateItem.Length.HasValue)
                                {
                                    checkInfo.Append($"必须为{validateItem.Length.Value}位字符, ");
                                }
                                if (validateItem.MaxLength.HasValue)
                                {
                                    checkInfo.Append($"不能超过{validateItem.MaxLength.Value}位字符, ");
                                }
                                if (validateItem.MinLength.HasValue)
                                {
                                    checkInfo.Append($"不能低于{validateItem.MinLength.Value}位字符, ");
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(validateItem.Type) && validateItem.Type.ToLower() == "enum")
                            {
                                // Commas in EnumType are shown as '|' separators.
                                checkInfo.Append("可选值为" + validateItem.EnumType.Replace(',', '|') + ", ");
                            }
                        }
                    }
                }
                // The single or multi-select wording follows the same checkbox and select-mode
                // rule as CheckData, and is appended only when the field has option labels.
                var optionLabels = GetOptions(formRules.options);
                var tipText = "";
                if (formRules.type.ToLower() == "checkbox")
                {
                    tipText = "多选";
                }
                else if (formRules.type.ToLower() == "select")
                {
                    if (formRules.props?.Value<string>("mode")?.ToLower() == "multiple" || formRules.props?.Value<string>("mode")?.ToLower() == "tags")
                    {
                        tipText = "多选";
                    }
                    else
                    {
                        tipText = "单选";
                    }
                }
                else
                {
                    tipText = "单选";
                }
                if (optionLabels.Count>0)
                {
                    checkInfo.Append( tipText+ ", 可选值为" + string.Join("|", optionLabels) + ", ");
                }
                // Only the type spelled exactly datePicker, with props.type range in any case,
                // gets this hint.
                if (formRules.type=="datePicker" && formRules.props?.Value<string>("type")?.ToLower() == "range")
                {
                    checkInfo.Append("值请用|分割填写, ");
                }
                checkInfoResult.Add(checkInfo.ToString());
                // Person and organization selects get a second numbered, optional item describing
                // a name that must correspond to the code, the pairing CheckData enforces for
                // persons by comparing checkValue with the found record's Name.
                switch (formRules.type)
                {
                    case "es-cf-people-select":
                        checkInfoResult.Add($"{i++}.{formRules.title}姓名: 非必填, {formRules.title}姓名的值必须与{formRules.title}企业工号对应");
                        break;
                    case "es-cf-company-select":
                        checkInfoResult.Add($"{i++}.{formRules.title}名称: 非必填, {formRules.title}名称的值必须与{formRules.title}机构编码对应");
                        break;
                    default:
                        break;
                }
            }
            // The result has a header line listing required titles separated by 、, a heading line,
            // then the item lines joined by CRLF, each AppendLine adding Environment.NewLine.
            StringBuilder result = new StringBuilder();
            result.AppendLine("必填项说明：" + string.Join("、", requiredResult).TrimEnd('、'));
            result.AppendLine("各项格式要求");
            result.AppendLine(string.Join("\r\n", checkInfoResult));
            return result.ToString();
        }
        /// <summary>
        /// 解析校验规则
        /// </summary>
        /// <param name="formRule"></param>
        /// <returns></returns>
        public static FormConfigInfo GetFormFonfig(JToken formRule)
        {
            // Missing keys leave the matching member null; CheckData and the instruction builder
            // then treat a null validate or options array as having no entries.
            FormConfigInfo result = new FormConfigInfo();
            result.title = formRule.Value<string>("title");
            result.validate = formRule.Value<JArray>("validate");
            result.options = formRule.Value<JArray>("options");
            result.field = formRule.Value<string>("field");
            result.type = formRule.Value<string>("type");
            result.props = formRule.Value<JObject>("props");
            return result;
        }
        #endregion
    }
    /// <summary>
    /// 用于解析表单配置项
    /// </summary>
    public class FormConfigInfo
    {
        /// <summary>
        /// CheckData compares this lower-cased, while the instruction builder compares several type
        /// names case-sensitively.
        /// </summary>
        public string type { get; set; }
        public string title { get; set; }
        public string field { get; set; }
        /// <summary>
        /// Array of option objects, each read for its label when matching and for its value when
        /// rewriting the submitted value.
        /// </summary>
        public JArray options { get; set; }
        public JArray validate { get; set; }
        /// <summary>
        /// Free-form settings; mode is read from it to detect multi-select and type to detect date
        /// ranges.
        /// </summary>
        public JObject props { get; set; }
    }
}
