/*
 * Loads the example data once and saves a form plus a UseInfo for a new document type, giving each
 * test its own target inside the demo share.
 */
using System;
using Newtonsoft.Json.Linq;
using TortaVia.NetTrmp.CustomerForm.BLL;
using TortaVia.NetTrmp.CustomerForm.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TortaVia.NetTrmp.CustomerForm.Tests
{
    /// <summary>
    /// 示例数据（example/demo.json）：张三（01:01）在示例直管分享中，王五（01:02）不在
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// Runs Program.LoadDemo once, when the type is first used; tests touch Demo just to force
        /// this load.
        /// </summary>
        public static readonly JObject Demo = Program.LoadDemo();
        public const string User = "zhangsan";
        public const string Company = "01:01";

        public static Guid ShareId => Demo["DirectShareId"].ToObject<Guid>();

        /// <summary>
        /// 保存表单（默认为示例表单）并为一个新的单据类型设置使用，返回单据类型
        /// </summary>
        public static string NewTarget(out Guid formId, JToken form = null, int priority = 1)
        {
            formId = Guid.NewGuid();
            FormInfo.Add(new Model.FormInfo { FormId = formId, Name = "测试表单", Content = (form ?? Demo["Form"]).ToString(), State = 1, CreatTime = DateTime.Now });
            // "Target" plus 32 hex digits, unique per call; the UseInfo tests cut the 6-character
            // prefix.
            var target = "Target" + Guid.NewGuid().ToString("N");
            UseInfo.Add(new Model.UseInfo { UseId = Guid.NewGuid(), DirectShareId = ShareId, Priority = priority, TargetName = target, EditFormId = formId, ViewFormId = formId, CreatTime = DateTime.Now });
            return target;
        }
    }
}
