/*
 * Tests the FormInfo and UseInfo business classes against the shared store: add, search, update,
 * activate and delete, including whether the cached reads see each change. It also tests how a
 * document type resolves to a use for a given user and company, and the rules lookup built on
 * that. Each test creates fresh ids so records left by other tests don't match.
 */
using System;
using TortaVia.NetTrmp.Common.Model;
using TortaVia.NetTrmp.CustomerForm.BLL;
using Xunit;

namespace TortaVia.NetTrmp.CustomerForm.Tests
{
    public class FormAndUseTests
    {
        [Fact]
        public void FormInfo_AddSearchUpdateActivateDelete()
        {
            var id = Guid.NewGuid();
            var name = "表单" + id.ToString("N");
            Assert.True(FormInfo.Add(new Model.FormInfo { FormId = id, Name = name, Content = "{\"Rules\":[]}", CreatTime = DateTime.Now }));
            Assert.True(FormInfo.Exists(id));
            Assert.Equal(name, FormInfo.GetModel(id).Name);
            // The name holds the lowercase hex of the id, so the uppercase search proves a
            // case-insensitive partial match.
            Assert.Single(FormInfo.Search<Model.FormInfo>(Name: id.ToString("N").ToUpper()));
            var page = new PageInfo { PageIndex = 1, PageSize = 1 };
            Assert.Single(FormInfo.Search<Model.FormInfo>(pageInfo: page));
            // With PageSize 1 only one form comes back, yet TotalCount counts every form, so at
            // least one other form must be stored.
            Assert.True(page.TotalCount > 1);

            var model = FormInfo.GetModelByCache(id);
            model.Name = "改名";
            Assert.True(FormInfo.Update(model));
            // The cached read returns the new name, so Update must not leave the old entry in the
            // cache.
            Assert.Equal("改名", FormInfo.GetModelByCache(id).Name);
            Assert.True(FormInfo.Activate(id));
            Assert.Equal(1, FormInfo.GetModel(id).State);

            Assert.True(FormInfo.Delete(id));
            Assert.False(FormInfo.Exists(id));
            // After delete the cached read gives null instead of the stale model.
            Assert.Null(FormInfo.GetModelByCache(id));
        }

        [Fact]
        public void UseInfo_AddSearchUpdateDelete()
        {
            var target = TestData.NewTarget(out var formId);
            // Substring(6) drops the "Target" prefix, leaving the uppercased hex as a partial,
            // case-insensitive name filter.
            var model = UseInfo.Search<Model.UseInfo>(TargetName: target.Substring(6).ToUpper())[0];
            Assert.Equal(formId, model.EditFormId);
            Assert.True(UseInfo.Exists(model.UseId, TestData.ShareId, target));
            Assert.False(UseInfo.Exists(model.UseId, Guid.NewGuid()));

            Assert.Equal(target, UseInfo.GetModelByCache(model.UseId).TargetName);
            // A mismatched target name makes the cached read return null.
            Assert.Null(UseInfo.GetModelByCache(model.UseId, "other"));
            model.Priority = 5;
            Assert.True(UseInfo.Update(model));
            Assert.Equal(5, UseInfo.GetModelByCache(model.UseId).Priority);

            Assert.True(UseInfo.Delete(model.UseId));
            Assert.Null(UseInfo.GetModel(model.UseId));
            Assert.Null(UseInfo.GetModelByCache(model.UseId));
        }

        [Fact]
        public void GetModelForTarget_TakesHighestPriorityOfUsersShare()
        {
            var target = TestData.NewTarget(out var formId, priority: 2);
            Assert.Equal(formId, UseInfo.GetModelForTarget(target.ToUpper(), TestData.User, TestData.Company).EditFormId);
            // wangwu at 01:02 is outside the demo share, so no use matches.
            Assert.Null(UseInfo.GetModelForTarget(target, "wangwu", "01:02"));

            var higher = new Model.UseInfo { UseId = Guid.NewGuid(), DirectShareId = TestData.ShareId, Priority = 3, TargetName = target, EditFormId = Guid.NewGuid(), ViewFormId = formId, CreatTime = DateTime.Now };
            UseInfo.Add(higher);
            // For the same target and share, priority 3 wins over 2.
            Assert.Equal(higher.UseId, UseInfo.GetModelForTarget(target, TestData.User, TestData.Company).UseId);
        }

        [Fact]
        public void GetFormRules_GivesEditFormRulesOrError()
        {
            var target = TestData.NewTarget(out var formId);
            var rules = ValidateFormData.GetFormRules(target, TestData.User, TestData.Company, out var editFormId, out var viewFormId, out var error);
            Assert.Equal(TestData.Demo["Form"]["Rules"].ToString(), rules.ToString());
            Assert.Equal(formId, editFormId);
            Assert.Equal(formId, viewFormId);
            Assert.Equal("", error);

            Assert.Null(ValidateFormData.GetFormRules(target, "wangwu", "01:02", out _, out _, out error));
            Assert.Equal("未找到对应的表单", error);
        }
    }
}
