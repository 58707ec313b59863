/*
 * Drives the module the way the host does, through Run, SetMtdValue, GetData and SetRunState. It
 * runs against a SamplerServer whose registers the tests read and write by the addresses taken
 * from the configuration. xUnit creates a new class instance for each test, so every test gets its
 * own server from the field initialiser. Effects on the device arrive by polling, so assertions
 * about read values go through WaitUntil, which retries every 20 ms for up to 10 s.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using HeadspaceSampler;
using UniLib.DataDef;
using UniLib.Modules;
using Xunit;

namespace UniDataIntegrationHub.Tests
{
    /// <summary>
    /// The module as the host runs it, against the sampler stand-in on a free port.
    /// </summary>
    public class DeviceLinkTests
    {
        /// <summary>
        /// Port 0 lets the server take any free port, which is read back through Port.
        /// </summary>
        private readonly SamplerServer sampler = new SamplerServer(0);

        private static UniDataIntegrationHubModule Run(int port)
        {
            // Points the connection at the given port before Init, so the module talks to the
            // local server.
            var module = TestConfig.Load(c => c.SelectToken("$..FactoryItemEntity.Port").Replace(port));
            module.Run();
            return module;
        }

        private UniDataIntegrationHubModule RunConnected()
        {
            var module = Run(sampler.Port);
            // A data point's Value is null until a first read has landed, so waiting for all of
            // them ensures every register has been polled at least once.
            WaitUntil(() => module.containerEngine.DataPool.DataPoints.All(x => x.Value != null));
            return module;
        }

        private static int Address(UniDataIntegrationHubModule module, string name)
        {
            // Single throws when the name is missing or appears twice, so a bad entry name fails
            // the test at once.
            return module.GetContainerConfig().DataEntries.Single(x => x.Name == name).Address;
        }

        private static bool HasConnectionFault()
        {
            // Looks in the process-wide ErrorHandler status for the module 1176, error 8101 pair
            // that these tests treat as the connection fault.
            return ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 1176 && x.Cfg.ErrorId == 8101);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void GetDataReturnsTheDeviceRegister()
        {
            var module = RunConnected();
            // The group value follows the device registers: it is 0 at the start, becomes 1 after
            // the bottle register is set, and reads 300 from the temperature register.
            Assert.Equal(0, module.GetData("顶空状态").Value);

            sampler[Address(module, "炉内有瓶")] = 1;
            WaitUntil(() => module.GetData("顶空状态").Value == 1);
            sampler[Address(module, "平衡温度设定")] = 300;
            WaitUntil(() => module.GetData("顶空设置").Value == 300);
        }

        [Fact]
        public void SetMtdValueWritesTheEntryAndGuardsTheStart()
        {
            var module = RunConnected();
            int temperature = Address(module, "平衡温度设定"), start = Address(module, "启动运行"), bottle = Address(module, "炉内有瓶");
            int shaking = Address(module, "振荡选择");

            sampler[shaking] = 1;
            Assert.True(module.SetMtdValue(new MtdValue { Name = "顶空平衡", Values = { ["平衡温度设定"] = 120, ["振荡选择"] = 1 } }));
            Assert.Equal(120, sampler[temperature]);
            Assert.Equal(0, sampler[shaking]);
            // With no Values given, the parameter falls back to its default of 80, the Defvalue
            // the configuration test sees.
            Assert.True(module.SetMtdValue(new MtdValue { Name = "顶空平衡" }));
            Assert.Equal(80, sampler[temperature]);

            // Time 0 is refused even though no bottle is present.
            Assert.False(module.SetMtdValue(new MtdValue { Name = "顶空启动运行", Time = 0 }));
            sampler[bottle] = 1;
            WaitUntil(() => module.GetData("顶空状态").Value == 1);
            // With a bottle reported, the start is refused and the start register stays 0.
            Assert.False(module.SetMtdValue(new MtdValue { Name = "顶空启动运行", Time = 5 }));
            Assert.Equal(0, sampler[start]);
            sampler[bottle] = 0;
            WaitUntil(() => module.GetData("顶空状态").Value == 0);
            // Once the bottle register reads 0 again, the same request succeeds and writes 1 to
            // the start register.
            Assert.True(module.SetMtdValue(new MtdValue { Name = "顶空启动运行", Time = 5 }));
            Assert.Equal(1, sampler[start]);

            Assert.False(module.SetMtdValue(new MtdValue { Name = "无此项" }));
        }

        [Fact]
        public async Task InjectionSignalWaitsForTheTimingOrTheEndOfTheRun()
        {
            var module = RunConnected();
            var injection = new MtdValue { Name = "顶空进样信号", Time = 1 };

            // SetMtdValue blocks for this item, so it runs on a pool thread and the test checks
            // that it is still pending after 300 ms.
            var wait = Task.Run(() => module.SetMtdValue(injection));
            await Task.Delay(300);
            Assert.False(wait.IsCompleted);
            // A 进样时间显示 value of 2 passes the requested Time of 1 and releases the call.
            sampler[Address(module, "进样时间显示")] = 2;
            Assert.True(await wait.WaitAsync(TimeSpan.FromSeconds(5)));

            // The register is cleared and polled back to 0 first, so the second call cannot return
            // on the old timing.
            sampler[Address(module, "进样时间显示")] = 0;
            WaitUntil(() => module.GetData("顶空进样信号").Value == 0);
            // While the state is Run, the call waits again, and leaving Run ends the wait with
            // true.
            module.SetRunState(RUNState.Run);
            wait = Task.Run(() => module.SetMtdValue(injection));
            await Task.Delay(300);
            Assert.False(wait.IsCompleted);
            module.SetRunState(RUNState.Prepare);
            Assert.True(await wait.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void LeavingRunResetsTheSampler()
        {
            var module = RunConnected();
            int reset = Address(module, "复位");

            // Entering Run leaves the reset register at 0; only the change from Run back to
            // Prepare writes 1.
            module.SetRunState(RUNState.Prepare);
            module.SetRunState(RUNState.Run);
            Assert.Equal(0, sampler[reset]);
            module.SetRunState(RUNState.Prepare);
            Assert.Equal(1, sampler[reset]);
        }

        [Fact]
        public void ConnectionFaultHoldsUntilTheDeviceListens()
        {
            // Binding to port 0 and stopping at once yields a port number where nothing listens.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Run(port);
            // The fault is expected to be present as soon as Run returns.
            Assert.True(HasConnectionFault());
            // Starting a server on that port lets the module's retry connect and clear the fault.
            new SamplerServer(port);
            WaitUntil(() => !HasConnectionFault());
        }
    }
}
