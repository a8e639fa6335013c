/*
 * Defines the data-access contract for form designs: key-based existence, insert, update and
 * delete returning success flags, plus a filtered, optionally paged search whose result type may
 * extend Model.FormInfo.
 */
using System;
using System.Collections.Generic;
using TortaVia.NetTrmp.Common.Model;

namespace TortaVia.NetTrmp.CustomerForm.IDAL
{
    /// <summary>
    /// 表单设计表的数据访问接口
    /// </summary>
    public interface IFormInfo
    {
        bool Exists(Guid FormId);

        bool Add(Model.FormInfo model);

        bool Update(Model.FormInfo model);

        bool Delete(Guid FormId);

        /// <summary>
        /// 按非 null 的条件查询，最新创建的在前；给出 pageInfo 时只取该页并填写总数
        /// </summary>
        List<T> Search<T>(Guid? FormId, string Name, string Content, int? State, string Remark, string Creater, DateTime? CreatTime, PageInfo pageInfo) where T : Model.FormInfo, new();
    }
}
