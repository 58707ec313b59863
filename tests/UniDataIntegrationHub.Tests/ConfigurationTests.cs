/*
 * Tests how the module reads its JSON configuration. Init picks the first file that exists among
 * the system path, the user path and a containerconfig.json in the same directory, and it fails
 * when none exists. From the loaded entries the module derives its method items, view bindings,
 * saved file and engine objects. Every test starts from the shipped configuration through
 * TestConfig and changes only what it checks.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UniLib.Modules;
using Xunit;

namespace UniDataIntegrationHub.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void InitLoadsTheSystemThenTheUserThenTheDefaultFile()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            string sys = Path.Combine(dir, "sys.json"), usr = Path.Combine(dir, "usr.json");
            var module = new UniDataIntegrationHubModule();
            // The temp directory is new and empty, so none of the three candidate files exists yet
            // and Init has nothing to load.
            Assert.False(module.Init(sys, usr));

            // The default file is written beside the two paths under the fixed name
            // containerconfig.json, and each file gets a different first entry name so the
            // assertion shows which file won.
            TestConfig.Write(c => c["ModuleDataEntries"][0]["Name"] = "默认", Path.Combine(dir, "containerconfig.json"));
            Assert.True(module.Init(sys, usr));
            Assert.Equal("默认", module.GetContainerConfig().ModuleDataEntries[0].Name);

            // A user file now exists and takes precedence over the default.
            TestConfig.Write(c => c["ModuleDataEntries"][0]["Name"] = "用户", usr);
            Assert.True(module.Init(sys, usr));
            Assert.Equal("用户", module.GetContainerConfig().ModuleDataEntries[0].Name);

            // A system file outranks both files written before it.
            TestConfig.Write(c => c["ModuleDataEntries"][0]["Name"] = "系统", sys);
            Assert.True(module.Init(sys, usr));
            Assert.Equal("系统", module.GetContainerConfig().ModuleDataEntries[0].Name);
        }

        [Fact]
        public void MethodItemsAndViewsFollowTheDataPositionTypes()
        {
            var module = TestConfig.Load(c => { });

            var items = module.GetMtdItems();
            // Each item is shown as Name plus Location, so both the order of the items and their
            // Send or Reply direction are checked.
            Assert.Equal(new[] { "顶空启动运行 Send", "顶空进样信号 Send", "顶空平衡 Reply" }, items.Select(x => $"{x.Name} {x.Location}"));
            Assert.Empty(items[0].Params);
            var param = Assert.Single(items[2].Params);
            Assert.Equal(("平衡温度设定", 80.0, 40.0, 200.0, "℃", "short"), (param.Name, param.Defvalue, param.MinValue, param.MaxValue, param.Unit, param.Type));

            // Each control name joins the entry name and the field with an underscore. mBool
            // fields bind to Checked and mDouble fields bind to Text.
            Assert.Equal(new[]
            {
                "顶空状态_炉内有瓶 Checked mBool", "顶空状态_正在卸瓶 Checked mBool", "顶空状态_进样时间显示 Text mDouble",
                "顶空状态_炉温 Text mDouble", "顶空设置_平衡温度设定 Text mDouble", "顶空设置_振荡选择 Checked mBool"
            }, module.GetMtdView().BindList.Select(x => $"{x.ctrlname} {x.element} {x.type}"));
            // Only the 顶空设置 fields become view items; the second has no unit, so its string ends
            // in a space.
            Assert.Equal(new[] { "顶空设置_平衡温度设定 ℃", "顶空设置_振荡选择 " }, module.GetViewItems().Select(x => $"{x.ctrlname} {x.Unit}"));
        }

        [Fact]
        public void SaveCfgWritesTheChangedConfiguration()
        {
            var path = TestConfig.Write(c => { });
            var module = new UniDataIntegrationHubModule();
            // No user path is given, so the file that was written is the one Init loads and the
            // one SaveCfg writes back to.
            module.Init(path, null);

            // The object returned by GetContainerConfig is changed in place, and SaveCfg then
            // serialises that same object.
            module.GetContainerConfig().DataEntries[0].Address = 100;
            module.SaveCfg();

            Assert.Equal(100, (int)JObject.Parse(File.ReadAllText(path))["DataEntries"][0]["Address"]);
        }

        [Fact]
        public void InactiveAndUnknownFactoryItemsAreSkipped()
        {
            var module = TestConfig.Load(c =>
            {
                var infos = (JArray)c["FactoryCfg"]["FactoryInfos"];
                var connections = (JArray)infos[0]["FactoryItems"];
                // Clones of the first connection item: one is deactivated and one gets a factory
                // name the module does not handle.
                var inactiveItem = connections[0].DeepClone();
                inactiveItem["IsActive"] = false;
                var unknownItem = connections[0].DeepClone();
                unknownItem["FactoryItemName"] = "Serial";
                // The factory is cloned before the extra items are added, so the deactivated
                // factory holds only the original item plus the unknown one added below.
                var inactiveFactory = infos[0].DeepClone();
                inactiveFactory["IsActive"] = false;
                connections.Add(inactiveItem);
                connections.Add(unknownItem);
                infos.Add(inactiveFactory);
                ((JArray)infos[1]["FactoryItems"]).Add(unknownItem);
                ((JArray)c["DataEntries"]).Add(new JObject { ["Name"] = "无IO", ["DataIOName"] = "无" });
            });

            var engine = module.containerEngine;
            // Only the original connection survives, with one protocol and one data IO.
            Assert.Single(engine.Connections);
            Assert.Single(engine.Protocols);
            Assert.Single(engine.DataIOs);
            // The count is pinned at 10 with the 无IO entry present, whose DataIOName matches no
            // IO.
            Assert.Equal(10, engine.DataPool.DataPoints.Count);
        }
    }
}
