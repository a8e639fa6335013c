using System;

namespace TortaVia.NetTrmp.CustomerForm.Model
{
    /// <summary>
    /// 单据使用设置表
    /// </summary>
    public class UseInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public Guid UseId { get; set; }

        /// <summary>
        /// 直管分享Id
        /// </summary>
        public Guid DirectShareId { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// 编辑表单
        /// </summary>
        public Guid EditFormId { get; set; }

        /// <summary>
        /// 查看表单
        /// </summary>
        public Guid ViewFormId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreatId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatTime { get; set; }
    }
}
