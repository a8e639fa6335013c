/*
 * Looks up people by username, either directly from the People table or through the process-wide
 * cache. It derives a display name that falls back to an empty string when nobody is found.
 */
using Dapper;
using TortaVia.Cache;

namespace TortaVia.NetTrmp.Common.BLL
{
    /// <summary>
    /// 人员
    /// </summary>
    public static class People
    {
        /// <summary>
        /// 按企业工号取人员，没有时为 null
        /// </summary>
        public static Model.People GetModel(string username)
        {
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                return conn.QueryFirstOrDefault<Model.People>("SELECT * FROM People WHERE Username = @username", new { username });
            }
        }

        /// <summary>
        /// 从缓存中取人员，没有时为 null
        /// </summary>
        public static Model.People GetModelByCache(string username)
        {
            // The loader delegates to GetModel, so the cached and uncached paths run the same
            // query. The "PeopleModel-" prefix separates these entries from the company entries in
            // the same cache.
            return NetTrmpEnvironment.InProcessCache.GetOrAddCache("PeopleModel-" + username, key => GetModel(username));
        }

        /// <summary>
        /// 取人员姓名，没有时为空
        /// </summary>
        public static string GetPeopleNameByUsername(string username)
        {
            return GetModelByCache(username)?.Name ?? "";
        }
    }
}
