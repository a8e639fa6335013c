/*
 * Holds one record of a custom form. The two form ids are typed properties, and every other JSON
 * property lands in Fields through Json.NET extension data, so parsing and merging keep fields the
 * class does not declare.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TortaVia.NetTrmp.CustomerForm.Model
{
    /// <summary>
    /// 自定义表单数据的基类
    /// </summary>
    public class CustomerFormBase
    {
        /// <summary>
        /// 编辑表单
        /// </summary>
        public Guid EditFormId { get; set; }

        /// <summary>
        /// 查看表单
        /// </summary>
        public Guid ViewFormId { get; set; }

        /// <summary>
        /// 表单自身的字段
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();

        /// <summary>
        /// 属性与表单字段合并为一个对象
        /// </summary>
        public JObject ToMergedObject()
        {
            // The serializer writes the typed properties and then spreads the Fields entries as
            // sibling properties of the same object.
            return JObject.FromObject(this);
        }

        /// <summary>
        /// 由 Json 生成对象，字段的文本原样保留
        /// </summary>
        public static T Parse<T>(string json) where T : CustomerFormBase
        {
            // DateParseHandling.None keeps date-like text as a string token instead of converting
            // it to a DateTime.
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}
