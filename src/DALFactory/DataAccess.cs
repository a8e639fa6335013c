using System;

namespace TortaVia.NetTrmp.CustomerForm.DALFactory
{
    /// <summary>
    /// 数据访问对象工厂
    /// </summary>
    public static class DataAccess
    {
        /// <summary>
        /// 创建接口 T 的数据访问对象：DAL 命名空间中与 T 同名（去掉开头的 I）的类
        /// </summary>
        public static T CreateObject<T>()
        {
            var className = "TortaVia.NetTrmp.CustomerForm.DAL." + typeof(T).Name.Substring(1);
            return (T)Activator.CreateInstance(typeof(DataAccess).Assembly.GetType(className, true));
        }
    }
}
