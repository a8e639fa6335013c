/*
 * Calls CheckData with one JSON rule at a time and checks either the rewritten value or part of
 * the error. It also checks the instruction text that GetValidateInfo builds from the demo form's
 * rules.
 */
using Newtonsoft.Json.Linq;
using TortaVia.NetTrmp.CustomerForm.BLL;
using Xunit;

namespace TortaVia.NetTrmp.CustomerForm.Tests
{
    public class ValidateFormDataTests
    {
        /// <summary>
        /// Select and checkbox options: the labels Red and Green store the values r and g.
        /// </summary>
        private const string Options = "'options':[{'label':'Red','value':'r'},{'label':'Green','value':'g'}]";

        /// <summary>
        /// expected：通过时为改写后的值，不通过时为错误信息中的一段
        /// </summary>
        [Theory]
        [InlineData("{'type':'input','title':'名称','validate':[{'required':true,'message':'请输入名称'}]}", "", "", false, "请输入名称")]
        [InlineData("{'type':'input','title':'名称','validate':[{'whitespace':true}]}", "  ", "", false, "不能全是空格组成")]
        [InlineData("{'type':'inputNumber','title':'金额','validate':[{'min':0,'max':100}]}", "99.5", "", true, "99.5")]
        [InlineData("{'type':'inputNumber','title':'金额','validate':[{'min':0,'max':100}]}", "150", "", false, "金额的值不能超过100")]
        [InlineData("{'type':'inputNumber','title':'金额','validate':[{'min':0,'max':100}]}", "-1", "", false, "金额的值不能低于0")]
        [InlineData("{'type':'inputNumber','title':'金额','validate':[{'min':0}]}", "abc", "", false, "金额的值必须为数字")]
        [InlineData("{'type':'input','title':'名称','validate':[{'max':3}]}", "  ab  ", "", true, "  ab  ")]
        [InlineData("{'type':'input','title':'名称','validate':[{'max':3}]}", "abcd", "", false, "名称长度不能超过3位")]
        [InlineData("{'type':'input','title':'名称','validate':[{'len':2}]}", "abc", "", false, "名称长度必须为2位")]
        [InlineData("{'type':'input','title':'编号','validate':[{'pattern':'^\\\\d+$'}]}", "12a", "", false, "编号格式不符合规范")]
        [InlineData("{'type':'input','title':'级别','validate':[{'type':'enum','enum':'abc,def'}]}", "def", "", true, "def")]
        [InlineData("{'type':'input','title':'级别','validate':[{'type':'enum','enum':'abc,def'}]}", "a", "", false, "中的一个")]
        [InlineData("{'type':'input','title':'级别','validate':[{'type':'enum','enum':'abc,def'}]}", "", "", true, "")]
        [InlineData("{'type':'select','title':'颜色'," + Options + "}", " red ", "", true, "r")]
        [InlineData("{'type':'select','title':'颜色'," + Options + "}", "Blue", "", false, "中选择")]
        [InlineData("{'type':'select','title':'颜色'," + Options + "}", "Red|Green", "", false, "只能选择一个")]
        [InlineData("{'type':'checkbox','title':'颜色'," + Options + "}", "red|GREEN", "", true, "r|g")]
        [InlineData("{'type':'checkbox','title':'颜色'," + Options + "}", "Red|red", "", false, "不可重复")]
        [InlineData("{'type':'es-cf-people-select','title':'经办人','validate':[{'required':true}]}", "nobody", "", false, "人员表中不存在")]
        [InlineData("{'type':'es-cf-people-select','title':'经办人','validate':[{'required':false}]}", "", "", true, "")]
        [InlineData("{'type':'es-cf-people-select','title':'经办人','validate':[{'required':true}]}", "zhangsan", "李四", false, "不对应")]
        [InlineData("{'type':'es-cf-people-select','title':'经办人','validate':[{'required':true}]}", "zhangsan", " 张三 ", true, "zhangsan")]
        [InlineData("{'type':'es-cf-company-select','title':'机构','validate':[{'required':true}]}", "01|99", "", false, "机构表中不存在")]
        public void CheckData_AppliesRule(string rule, string value, string checkValue, bool ok, string expected)
        {
            // Forces the demo load so the people and company lookups have data.
            _ = TestData.Demo;
            // CheckData returns pass or fail, rewrites value by ref, and compares checkValue with
            // the name field: " red " becomes r by a trimmed, case-insensitive label match,
            // red|GREEN becomes r|g, "  ab  " passes max 3 yet stays as given, and zhangsan passes
            // with " 张三 " but fails with 李四.
            Assert.Equal(ok, ValidateFormData.CheckData(JObject.Parse(rule), checkValue, ref value, out var error));
            if (ok)
            {
                Assert.Equal(expected, value);
            }
            else
            {
                Assert.Contains(expected, error);
            }
        }

        [Fact]
        public void GetValidateInfo_WritesInstructions()
        {
            var text = ValidateFormData.GetValidateInfo(TestData.Demo["Form"]["Rules"].Children());
            // The text opens with the required fields in column order.
            Assert.StartsWith("必填项说明：合同名称、金额、经办人、签约机构", text);
            Assert.Contains("1.合同名称: 必填, 不能超过20位字符, \r\n2.金额: 必填, 最大值为1000000, 最小值为0, \r\n", text);
            Assert.Contains("4.标签: 多选, 可选值为紧急|保密, \r\n", text);
            // Numbering is 1-based column order, so 经办人 at index 6 is item 7.
            Assert.Contains("7.经办人: 必填, 企业工号\r\n8.经办人姓名: 非必填, 经办人姓名的值必须与经办人企业工号对应\r\n", text);
            // Fields without a template column, such as 内部编号 and 附件, get no instructions.
            Assert.DoesNotContain("内部编号", text);
            Assert.DoesNotContain("附件", text);
        }
    }
}
