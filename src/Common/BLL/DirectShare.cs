/*
 * Returns every member row of one direct share straight from the DirectSharePeople table, without
 * caching, and returns an empty list when the id has no members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TortaVia.NetTrmp.Common.Model;

namespace TortaVia.NetTrmp.Common.BLL.DirectShare
{
    /// <summary>
    /// 直管分享
    /// </summary>
    public static class DirectShare
    {
        /// <summary>
        /// 取直管分享的全部人员
        /// </summary>
        public static List<DirectSharePeople> GetAllDirectSharePeopleList(Guid directShareId)
        {
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                return conn.Query<DirectSharePeople>("SELECT * FROM DirectSharePeople WHERE DirectShareId = @directShareId", new { directShareId }).ToList();
            }
        }
    }
}
