using Newtonsoft.Json;

namespace TortaVia.NetTrmp.CustomerForm.Model
{
    /// <summary>
    /// 表单项的一条校验规则（validate 数组中的一项）
    /// </summary>
    public class ValidateInfo
    {
        /// <summary>
        /// 是否必填
        /// </summary>
        public bool? Required { get; set; }

        /// <summary>
        /// 是否不能全是空格
        /// </summary>
        public bool? WhiteSpace { get; set; }

        /// <summary>
        /// 长度（数字项为值）
        /// </summary>
        [JsonProperty("len")]
        public decimal? Length { get; set; }

        /// <summary>
        /// 最大长度（数字项为最大值）
        /// </summary>
        [JsonProperty("max")]
        public decimal? MaxLength { get; set; }

        /// <summary>
        /// 最小长度（数字项为最小值）
        /// </summary>
        [JsonProperty("min")]
        public decimal? MinLength { get; set; }

        /// <summary>
        /// 正则表达式
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// 校验类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 可选值，逗号分隔
        /// </summary>
        [JsonProperty("enum")]
        public string EnumType { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }
    }
}
