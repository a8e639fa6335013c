// 替身：代替厂商的 TortaVia.Utility 库，只含本模块调用的 ErrorInfo。
namespace TortaVia.Utility.Process
{
    /// <summary>
    /// 错误信息
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// 行号（-1 表示整张表）
        /// </summary>
        public int IntValue { get; set; }

        /// <summary>
        /// 显示的错误信息
        /// </summary>
        public string ShowMessage { get; set; }
    }
}
