/*
 * Collects column conditions and their Dapper parameters, then turns them into an EXISTS check or
 * a newest-first, optionally paged SELECT on one table. The static Execute runs any write
 * statement. Table and column names are concatenated into the SQL, while values travel as
 * parameters named after their columns.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TortaVia.NetTrmp.Common.Model;

namespace TortaVia.NetTrmp.CustomerForm.DAL
{
    /// <summary>
    /// 单表查询条件：非 null 的条件才加入，文本用 ILIKE 比较，其余用等于
    /// </summary>
    internal class SqlFilter
    {
        private readonly string table;
        private readonly List<string> conditions = new List<string>();
        private readonly DynamicParameters parameters = new DynamicParameters();

        public SqlFilter(string table)
        {
            this.table = table;
        }

        /// <summary>
        /// 加入一个条件
        /// </summary>
        public SqlFilter Add(string column, object value)
        {
            if (value != null)
            {
                // Add("Name", "ab%") yields "Name ILIKE @Name", while Add("State", 1) yields
                // "State = @State".
                conditions.Add(column + (value is string ? " ILIKE @" : " = @") + column);
                parameters.Add(column, value);
            }
            return this;
        }

        private string Where
        {
            // With no conditions this is empty, so the query covers the whole table.
            get { return conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions); }
        }

        /// <summary>
        /// 是否有符合条件的记录
        /// </summary>
        public bool Exists()
        {
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                return conn.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM " + table + Where + ")", parameters);
            }
        }

        /// <summary>
        /// 查询，最新创建的在前；给出 pageInfo 时只取该页并填写总数
        /// </summary>
        public List<T> Search<T>(PageInfo pageInfo)
        {
            var sql = "SELECT * FROM " + table + Where + " ORDER BY CreatTime DESC";
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                if (pageInfo != null)
                {
                    // The count runs with the same filter before the paging parameters are added.
                    pageInfo.TotalCount = conn.ExecuteScalar<int>("SELECT count(*) FROM " + table + Where, parameters);
                    sql += " LIMIT @PageSize OFFSET @Offset";
                    parameters.Add("PageSize", pageInfo.PageSize);
                    // For PageIndex 3 and PageSize 20, the offset is 40, so rows 41 to 60 are
                    // returned.
                    parameters.Add("Offset", (pageInfo.PageIndex - 1) * pageInfo.PageSize);
                }
                return conn.Query<T>(sql, parameters).ToList();
            }
        }

        /// <summary>
        /// 执行写入语句，返回是否写入了记录
        /// </summary>
        public static bool Execute(string sql, object param)
        {
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                // Dapper returns the total affected rows, so any row written gives true.
                return conn.Execute(sql, param) > 0;
            }
        }
    }
}
