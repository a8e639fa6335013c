namespace TortaVia.NetTrmp.Common.Model
{
    /// <summary>
    /// 机构
    /// </summary>
    public class Company
    {
        /// <summary>
        /// 机构编码：自顶级机构起的各级编码以 ':' 连接，如 01:02:07
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 状态（1 为有效）
        /// </summary>
        public int State { get; set; }
    }
}
