/*
 * Business layer over form design records. Reads and writes go through a data-access object that
 * the factory creates once, and single records are also cached in process under "FormInfoModel-"
 * plus the id. Update and Delete remove that key after writing, while Add leaves the cache alone.
 * GetModel and Activate query storage directly through Search; only GetModelByCache reads from the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.Model;
using TortaVia.Cache;

namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    /// <summary>
    /// 表单设计表
    /// </summary>
	public static class FormInfo
	{
        /// <summary>
        /// Created when the class is first initialized and shared by every call.
        /// </summary>
        private static readonly TortaVia.NetTrmp.CustomerForm.IDAL.IFormInfo dal = TortaVia.NetTrmp.CustomerForm.DALFactory.DataAccess.CreateObject<TortaVia.NetTrmp.CustomerForm.IDAL.IFormInfo>();
		#region  BasicMethod

		#region  ExistsAndAddAndUpdate


        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public static bool Exists(Guid FormId)
        {
            return dal.Exists(FormId);
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public static bool Add(Model.FormInfo model)
        {
            return dal.Add(model);
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public static bool Update(Model.FormInfo model)
        {
            // The cached entry is evicted after the write, so the next GetModelByCache reloads
            // the new row from storage.
            var result = dal.Update(model);
            DeleteCache(model.FormId);
            return result;
        }

        /// <summary>
        /// 删除一个对象
        /// </summary>
        public static bool Delete(Guid FormId)
        {
            var result = dal.Delete(FormId);
            // The key is removed whatever the delete returned.
            DeleteCache(FormId);
            return result;
        }

        /// <summary>
        /// 得到一个对象
        /// </summary>
        public static Model.FormInfo GetModel(Guid FormId)
        {
            // Searches by id with no other filter and takes the first match. It returns null when
            // the search gives null or an empty list, and it does not read the cache.
            var model = Search<Model.FormInfo>(FormId);
            return model?.FirstOrDefault();
        }

        private static void DeleteCache(Guid formId)
        {
            // This key format must match the one GetModelByCache builds, or eviction would miss
            // the cached entry.
            var cacheKey = "FormInfoModel-" + formId;
            NetTrmpEnvironment.InProcessCache.Remove(cacheKey);
        }
        /// <summary>
        /// 从缓存中获取表单
        /// </summary>
        /// <param name="FormId"></param>
        /// <returns></returns>
        public static Model.FormInfo GetModelByCache(Guid FormId)
        {
            var cacheKey = "FormInfoModel-" + FormId;
            return NetTrmpEnvironment.InProcessCache.GetOrAddCache(cacheKey, key => GetModel(FormId));
        }

        /// <summary>
        /// 通过搜索类获取对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="FormId">主键</param>
        /// <param name="Name">表单名称</param>
        /// <param name="Content">表单内容</param>
        /// <param name="State">表单状态</param>
        /// <param name="Remark">备注</param>
        /// <param name="CreatTime">创建时间</param>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static List<T> Search<T>(Guid? FormId = null, string Name = null, string Content = null, int? State = null, string Remark = null, string Creater = null, DateTime? CreatTime = null, PageInfo pageInfo = null) where T : Model.FormInfo, new()
        {
            // Only Name gets this treatment: a non-blank value is wrapped in % wildcards, so
            // "Order" becomes "%Order%" and matches anywhere in the name. The other strings are
            // passed exactly as given.
            if (!string.IsNullOrWhiteSpace(Name))
            {
                Name = "%" + Name + "%";
            }
            return dal.Search<T>(FormId, Name, Content, State, Remark, Creater, CreatTime, pageInfo);
        }
        #endregion

        #region 单个字段存取
        /// <summary>
        /// 更改数据至状态
        /// </summary>
        public static bool Activate(Guid value)
        {
            // Returns false when the form does not exist, and true without writing when State is
            // already 1. Otherwise it sets State to 1 and returns the result of Update, which also
            // clears the cache entry.
            var model = GetModel(value);
            if (model == null)
            {
                return false;
            }
            if (model.State == 1)
            {
                return true;
            }
            model.State = 1;
            return Update(model);
        }
        #endregion
        #endregion BasicMethod
	}
}
