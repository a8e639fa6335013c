/*
 * Business layer over usage settings that tie a target name and a direct share to edit and view
 * forms, each with a priority. Records are cached two ways: by id under "UseInfoModel-", and for
 * 20 minutes per user and lower-case target under "CFTargetUse-". Every write clears both kinds
 * through DeleteCache, which expands the record's DirectShareId into its people to rebuild the
 * per-user keys. GetModelForTarget resolves a user's target to its highest-priority setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TortaVia.NetTrmp.Common.BLL;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.Model;
using TortaVia.NetTrmp.CustomerForm.IDAL;
using TortaVia.NetTrmp.CustomerForm.DALFactory;
using TortaVia.Cache;

namespace TortaVia.NetTrmp.CustomerForm.BLL
{
    /// <summary>
    /// 单据使用设置表
    /// </summary>
	public static class UseInfo
	{
        /// <summary>
        /// Created once when the class is initialized and shared by every call.
        /// </summary>
        private static readonly TortaVia.NetTrmp.CustomerForm.IDAL.IUseInfo dal = TortaVia.NetTrmp.CustomerForm.DALFactory.DataAccess.CreateObject<TortaVia.NetTrmp.CustomerForm.IDAL.IUseInfo>();
		#region  BasicMethod

		#region  ExistsAndAddAndUpdate

		/// <summary>
		/// 是否存在该记录
		/// </summary>
		public static bool Exists(Guid UseId,Guid? DirectShareId = null, string TargetName = null, DateTime? CreatTime = null)
		{
			return dal.Exists(UseId,DirectShareId,TargetName,CreatTime);
		}

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public static bool Add(Model.UseInfo model)
		{
            var result = dal.Add(model);
            // Clearing after the insert makes later per-user lookups for this target rebuild their
            // answer, so the new record can take part in the priority choice.
            DeleteCache(model);
            return result;
		}

		/// <summary>
		/// 更新一条数据
		/// </summary>
		public static bool Update(Model.UseInfo model)
		{
            // The stored record is read before the write, so the keys of its old share and target
            // are evicted as well as the new ones.
            var old = GetModel(model.UseId);
            var result = dal.Update(model);
            if (old != null)
            {
                DeleteCache(old);
            }
            DeleteCache(model);
            return result;
		}

		/// <summary>
		/// 删除一个对象
		/// </summary>
		public static bool Delete(Guid UseId)
		{
            // The record is fetched first because its share and target are needed to build the
            // keys to clear. A missing record returns true and nothing is deleted.
            var model = GetModelByCache(UseId);
            if (model == null)
            {
                return true;
            }
            var result = dal.Delete(UseId);
            DeleteCache(model);
			return result;
		}

		/// <summary>
		/// 得到一个对象
		/// </summary>
		public static Model.UseInfo GetModel(Guid UseId, string TargetName = null)
        {
            // TargetName passes through Search, which wraps it in %, so GetModel(id, "x") matches
            // a record whose target contains "x".
            var model = Search<Model.UseInfo>(UseId, TargetName: TargetName);
            return model?.FirstOrDefault();
        }

        public static void DeleteCache(Model.UseInfo model)
        {
            var cacheKey = "UseInfoModel-" + model.UseId;
            NetTrmpEnvironment.InProcessCache.Remove(cacheKey);
            // Clears one key per person in the share. For user "u1" and target "Order" the key is
            // "CFTargetUse-u1-order". It is lower-cased the same way as in GetModelForTarget so
            // the keys match.
            foreach (var item in Common.BLL.DirectShare.DirectShare.GetAllDirectSharePeopleList(model.DirectShareId))
            {
                cacheKey = "CFTargetUse-" + item.Username + "-" + model.TargetName.ToLower();
                NetTrmpEnvironment.InProcessCache.Remove(cacheKey);
            }

        }
        /// <summary>
        /// 从缓存中获取
        /// </summary>
        /// <param name="UseId"></param>
        /// <returns></returns>
        public static Model.UseInfo GetModelByCache(Guid UseId, string TargetName = null)
        {
            var cacheKey = "UseInfoModel-" + UseId;
            // TargetName is not part of the key, so only the unfiltered record is cached; a
            // filtered lookup goes straight to storage.
            if (TargetName != null)
            {
                return GetModel(UseId, TargetName);
            }
            return NetTrmpEnvironment.InProcessCache.GetOrAddCache(cacheKey, key => GetModel(UseId));
        }
                /// <summary>
        /// 通过搜索类获取对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="UseId">主键</param>
        /// <param name="DirectShareId">直管分享Id</param>
        /// <param name="Priority">优先级</param>
        /// <param name="EditFormId">编辑表单</param>
        /// <param name="ViewFormId">查看表单</param>
        /// <param name="Remark">备注</param>
        /// <param name="CreatId">创建人</param>
        /// <param name="CreatTime">创建时间</param>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static List<T> Search<T>(Guid? UseId = null, Guid? DirectShareId = null, int? Priority = null, string TargetName = null, Guid? EditFormId = null, Guid? ViewFormId = null, string Remark = null, string CreatId = null, DateTime? CreatTime = null, PageInfo pageInfo = null) where T : Model.UseInfo, new()
        {
            // A non-blank TargetName is wrapped in % for a partial match; all other filters are
            // passed unchanged.
            if (!string.IsNullOrWhiteSpace(TargetName))
            {
                TargetName = "%" + TargetName + "%";
            }
            return dal.Search<T>(UseId, DirectShareId, Priority, TargetName, EditFormId, ViewFormId, Remark, CreatId, CreatTime, pageInfo);
        }
        #endregion

        #region 单个字段存取
        /// <summary>
        /// 获取模型
        /// </summary>
        public static Model.UseInfo GetModelForTarget(string target, string username, string companyId)
        {
            // A blank or null target returns null without touching the cache or storage.
            if (string.IsNullOrWhiteSpace(target))
            {
                return null;
            }
            // The key holds the username and target but not companyId, so a cached answer is
            // reused for that user whatever companyId later calls pass.
            var cacheKey = "CFTargetUse-" + username + "-" + target.ToLower();
            return NetTrmpEnvironment.InProcessCache.GetOrAddCache(cacheKey, k =>
            {
                // This three-argument lookup resolves the settings that apply to the user.
                // OrderByDescending is stable, so among equal priorities the first one storage
                // returned wins. An empty result gives null. The cached entry lasts 20 minutes
                // unless DeleteCache clears it sooner.
                var models = dal.Search<Model.UseInfo>(target, username, companyId);
                return models == null ? null : models.OrderByDescending(a => a.Priority).FirstOrDefault();
            }, TimeSpan.FromMinutes(20));
        }
        #endregion
        #endregion BasicMethod
    }
}
