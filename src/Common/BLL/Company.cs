/*
 * Reads the Company table for sub-company lists, names and scope checks. It relies on a
 * descendant's code starting with its ancestor's code plus ':'. The name and model lookups go
 * through the process-wide cache, while the other methods query the database on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TortaVia.Cache;

namespace TortaVia.NetTrmp.Common.BLL
{
    /// <summary>
    /// 机构。机构编码为自顶级机构起的各级编码以 ':' 连接，下级机构的编码以上级编码加 ':' 开头
    /// </summary>
    public static class Company
    {
        /// <summary>
        /// 取各级下级机构，includeSelf 时本机构在最前
        /// </summary>
        public static List<Model.Company> GetSubCompanies(string companyId, bool includeSelf)
        {
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                // Appending ':' keeps look-alike codes out: for "01:02", the code "01:02:07"
                // matches but "01:020" does not.
                return conn.Query<Model.Company>("SELECT * FROM Company WHERE (ID = @companyId AND @includeSelf) OR starts_with(ID, @companyId || ':') ORDER BY ID", new { companyId, includeSelf }).ToList();
            }
        }

        /// <summary>
        /// 取机构名称，没有时为空
        /// </summary>
        public static string GetCompanyNameByID(string id)
        {
            return GetModelByCache(id)?.Name ?? "";
        }

        /// <summary>
        /// 取自顶级机构到本机构的名称，以 '/' 连接
        /// </summary>
        public static string GetCompanyNameWithParent(string id)
        {
            // For "01:02:07", this builds the ids "01", "01:02" and "01:02:07". Because each
            // ancestor code is shorter, ordering by length gives the names from the top down, and
            // missing levels simply drop out of the join.
            var parts = id.Split(':');
            var ids = Enumerable.Range(1, parts.Length).Select(n => string.Join(":", parts.Take(n))).ToArray();
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                return string.Join("/", conn.Query<string>("SELECT Name FROM Company WHERE ID = ANY(@ids) ORDER BY length(ID)", new { ids }));
            }
        }

        /// <summary>
        /// 从缓存中取机构，没有时为 null
        /// </summary>
        public static Model.Company GetModelByCache(string id)
        {
            // The "CompanyModel-" prefix keeps these entries apart from the people entries that
            // share the same cache.
            return NetTrmpEnvironment.InProcessCache.GetOrAddCache("CompanyModel-" + id, key =>
            {
                using (var conn = NetTrmpEnvironment.CreateConnection())
                {
                    return conn.QueryFirstOrDefault<Model.Company>("SELECT * FROM Company WHERE ID = @id", new { id });
                }
            });
        }

        /// <summary>
        /// 取编码或名称为 companyName、且为 peopleRange 本身或其下级的机构编码；否则为 null，reason 说明原因
        /// </summary>
        public static string GetValidCompanyId(string companyName, string peopleRange, ref string reason)
        {
            List<string> ids;
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                // A value can match either a code or a name, so repeated names can yield several
                // ids.
                ids = conn.Query<string>("SELECT ID FROM Company WHERE ID = @companyName OR Name = @companyName", new { companyName }).ToList();
            }
            if (ids.Count == 0)
            {
                reason = "机构'" + companyName + "'不存在";
                return null;
            }
            // An id counts as in range when it equals peopleRange or descends from it: "01:02:07"
            // qualifies for "01:02". The query has no ORDER BY, so when several ids qualify, which
            // one is returned is not fixed.
            var id = ids.FirstOrDefault(m => m == peopleRange || m.StartsWith(peopleRange + ":"));
            if (id == null)
            {
                // reason is written only on failure; on success the caller's value is left
                // unchanged.
                reason = "机构'" + companyName + "'不在管辖范围内";
            }
            return id;
        }
    }
}
