/*
 * Implements IUseInfo over the UseInfo table. The field-by-field Exists and Search go through
 * SqlFilter, and each write runs a single statement. The second Search finds the settings that
 * apply to one person by checking membership in DirectSharePeople.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.IDAL;

namespace TortaVia.NetTrmp.CustomerForm.DAL
{
    /// <summary>
    /// 单据使用设置表（PostgreSQL）
    /// </summary>
    public class UseInfo : IUseInfo
    {
        public bool Exists(Guid UseId, Guid? DirectShareId, string TargetName, DateTime? CreatTime)
        {
            // UseId is not nullable, so its condition is always added; the other filters apply
            // only when given, and TargetName is matched with ILIKE.
            return new SqlFilter("UseInfo").Add("UseId", UseId).Add("DirectShareId", DirectShareId).Add("TargetName", TargetName).Add("CreatTime", CreatTime).Exists();
        }

        public bool Add(Model.UseInfo model)
        {
            return SqlFilter.Execute("INSERT INTO UseInfo (UseId, DirectShareId, Priority, TargetName, EditFormId, ViewFormId, Remark, CreatId, CreatTime) VALUES (@UseId, @DirectShareId, @Priority, @TargetName, @EditFormId, @ViewFormId, @Remark, @CreatId, @CreatTime)", model);
        }

        public bool Update(Model.UseInfo model)
        {
            // All columns except the key are overwritten. It returns false when no row has this
            // UseId.
            return SqlFilter.Execute("UPDATE UseInfo SET DirectShareId = @DirectShareId, Priority = @Priority, TargetName = @TargetName, EditFormId = @EditFormId, ViewFormId = @ViewFormId, Remark = @Remark, CreatId = @CreatId, CreatTime = @CreatTime WHERE UseId = @UseId", model);
        }

        public bool Delete(Guid UseId)
        {
            return SqlFilter.Execute("DELETE FROM UseInfo WHERE UseId = @UseId", new { UseId });
        }

        public List<T> Search<T>(Guid? UseId, Guid? DirectShareId, int? Priority, string TargetName, Guid? EditFormId, Guid? ViewFormId, string Remark, string CreatId, DateTime? CreatTime, PageInfo pageInfo) where T : Model.UseInfo, new()
        {
            return new SqlFilter("UseInfo").Add("UseId", UseId).Add("DirectShareId", DirectShareId).Add("Priority", Priority).Add("TargetName", TargetName)
                .Add("EditFormId", EditFormId).Add("ViewFormId", ViewFormId).Add("Remark", Remark).Add("CreatId", CreatId).Add("CreatTime", CreatTime).Search<T>(pageInfo);
        }

        public List<T> Search<T>(string target, string username, string companyId) where T : Model.UseInfo, new()
        {
            using (var conn = NetTrmpEnvironment.CreateConnection())
            {
                // lower() on both sides gives a case-insensitive exact match with no wildcards, so
                // "Contract" finds "contract". The username and company must sit on the same
                // member row. EXISTS returns each setting once even when the person is listed more
                // than once, and the result has no ordering, not even by Priority.
                return conn.Query<T>("SELECT u.* FROM UseInfo u WHERE lower(u.TargetName) = lower(@target) AND EXISTS (SELECT 1 FROM DirectSharePeople d WHERE d.DirectShareId = u.DirectShareId AND d.Username = @username AND d.CompanyId = @companyId)", new { target, username, companyId }).ToList();
            }
        }
    }
}
