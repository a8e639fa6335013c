/*
 * Holds the process-wide shared state: one in-process cache used by the lookup classes, and a
 * connection string read once from NETTRMP_CONNECTION, with a local PostgreSQL fallback.
 */
using System;
using Npgsql;
using TortaVia.Cache;

namespace TortaVia.NetTrmp
{
    /// <summary>
    /// 平台运行环境
    /// </summary>
    public static class NetTrmpEnvironment
    {
        /// <summary>
        /// 进程内缓存
        /// </summary>
        public static InProcessCache InProcessCache { get; } = new InProcessCache();

        /// <summary>
        /// 数据库连接串，取自环境变量 NETTRMP_CONNECTION，默认为本机 PostgreSQL
        /// </summary>
        public static string ConnectionString { get; } = System.Environment.GetEnvironmentVariable("NETTRMP_CONNECTION")
            ?? "Host=localhost;Port=5432;Database=nettrmp;Username=nettrmp;Password=nettrmp";

        /// <summary>
        /// 新建数据库连接
        /// </summary>
        public static NpgsqlConnection CreateConnection()
        {
            // Each call returns a new, unopened connection. Callers dispose it with using, and
            // Dapper opens a closed connection itself.
            return new NpgsqlConnection(ConnectionString);
        }
    }
}
