/*
 * Implements IFormInfo over the FormInfo table through SqlFilter. Existence checks and searches
 * are built from the non-null arguments, and each write runs one parameterised statement and
 * reports whether any row changed.
 */
using System;
using System.Collections.Generic;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.IDAL;

namespace TortaVia.NetTrmp.CustomerForm.DAL
{
    /// <summary>
    /// 表单设计表（PostgreSQL）
    /// </summary>
    public class FormInfo : IFormInfo
    {
        public bool Exists(Guid FormId)
        {
            return new SqlFilter("FormInfo").Add("FormId", FormId).Exists();
        }

        public bool Add(Model.FormInfo model)
        {
            return SqlFilter.Execute("INSERT INTO FormInfo (FormId, Name, Content, State, Remark, Creater, CreatTime) VALUES (@FormId, @Name, @Content, @State, @Remark, @Creater, @CreatTime)", model);
        }

        public bool Update(Model.FormInfo model)
        {
            // Every column is overwritten, including Creater and CreatTime. It returns false when
            // no row has this FormId, and nothing is inserted in that case.
            return SqlFilter.Execute("UPDATE FormInfo SET Name = @Name, Content = @Content, State = @State, Remark = @Remark, Creater = @Creater, CreatTime = @CreatTime WHERE FormId = @FormId", model);
        }

        public bool Delete(Guid FormId)
        {
            return SqlFilter.Execute("DELETE FROM FormInfo WHERE FormId = @FormId", new { FormId });
        }

        public List<T> Search<T>(Guid? FormId, string Name, string Content, int? State, string Remark, string Creater, DateTime? CreatTime, PageInfo pageInfo) where T : Model.FormInfo, new()
        {
            // Text arguments are compared with ILIKE, so Name "ab" matches "AB" exactly, while "%"
            // and "_" act as wildcards.
            return new SqlFilter("FormInfo").Add("FormId", FormId).Add("Name", Name).Add("Content", Content).Add("State", State)
                .Add("Remark", Remark).Add("Creater", Creater).Add("CreatTime", CreatTime).Search<T>(pageInfo);
        }
    }
}
