using System;

namespace TortaVia.NetTrmp.CustomerForm.Model
{
    /// <summary>
    /// 表单设计表
    /// </summary>
    public class FormInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public Guid FormId { get; set; }

        /// <summary>
        /// 表单名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 表单内容：{"Rules":[...]}
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 表单状态（1 为启用）
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string Creater { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatTime { get; set; }
    }
}
