/*
 * Defines the data-access contract for usage settings: key-based writes and filtered, optionally
 * paged searches, plus a lookup of the settings for a document type that apply to one person
 * through direct-share membership.
 */
using System;
using System.Collections.Generic;
using TortaVia.NetTrmp.Common.Model;

namespace TortaVia.NetTrmp.CustomerForm.IDAL
{
    /// <summary>
    /// 单据使用设置表的数据访问接口
    /// </summary>
    public interface IUseInfo
    {
        /// <summary>
        /// UseId is always used as a filter; the other three parameters filter only when they are
        /// non-null.
        /// </summary>
        bool Exists(Guid UseId, Guid? DirectShareId, string TargetName, DateTime? CreatTime);

        bool Add(Model.UseInfo model);

        bool Update(Model.UseInfo model);

        bool Delete(Guid UseId);

        /// <summary>
        /// 按非 null 的条件查询，最新创建的在前；给出 pageInfo 时只取该页并填写总数
        /// </summary>
        List<T> Search<T>(Guid? UseId, Guid? DirectShareId, int? Priority, string TargetName, Guid? EditFormId, Guid? ViewFormId, string Remark, string CreatId, DateTime? CreatTime, PageInfo pageInfo) where T : Model.UseInfo, new();

        /// <summary>
        /// 单据类型为 target（不分大小写）且该人员在其直管分享中的设置
        /// </summary>
        List<T> Search<T>(string target, string username, string companyId) where T : Model.UseInfo, new();
    }
}
