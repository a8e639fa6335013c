using System;

namespace TortaVia.NetTrmp.Common.Model
{
    /// <summary>
    /// 直管分享的人员
    /// </summary>
    public class DirectSharePeople
    {
        /// <summary>
        /// 直管分享Id
        /// </summary>
        public Guid DirectShareId { get; set; }

        /// <summary>
        /// 机构编码
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// 企业工号
        /// </summary>
        public string Username { get; set; }
    }
}
