namespace TortaVia.NetTrmp.Common.Model
{
    /// <summary>
    /// 人员
    /// </summary>
    public class People
    {
        /// <summary>
        /// 企业工号
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属机构编码
        /// </summary>
        public string Company { get; set; }
    }
}
