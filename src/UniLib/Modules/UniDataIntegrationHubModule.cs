/*
 * Adapts a ContainerEngine to the host's IModule interface so the system can initialise, run and
 * query it. Most calls forward to the engine, log any exception, and fall back to an empty list,
 * null, LOST or false when the engine is missing or throws. Init must run first, because it
 * creates the engine from a JSON configuration file. SetMtdValue and SetRunState share the
 * volatile IsWaitingForInjection flag: one thread blocks while waiting for an injection, and
 * leaving the Run state clears the flag to release it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UniDataIntegrationHub.DataAcquisitionPool;
using UniDataIntegrationHub.ModuleIntegration;
using UniDataIntegrationHub.ModuleIntegration.Shared;
using UniLib.DataDef;
using UniLib.Logger;
using UniLib.Modules;
namespace UniLib.Modules
{
    public class UniDataIntegrationHubModule : IModule, ISignalSources
    {
        /// <summary>
        /// Volatile so that a change made by SetRunState on one thread is seen by the polling loop
        /// in WaitForSampleInjectionSignal on another.
        /// </summary>
        private volatile bool IsWaitingForInjection = false;
        public ContainerEngine containerEngine;
        private readonly SemaphoreSlim _asyncLock = new SemaphoreSlim(1, 1);
        public ISysCtrl SysCtrl { get; set; }
        public IModule Parent { get; set; }

        public string SN { get; set; }

        public event ModuleDef.DataChangedFunc DataChanged;
        public event ModuleDef.ModuleStateFunc StateChanged;

        public List<IModule> GetChildren()
        {
            return new List<IModule>();
        }

        /// <summary>
        /// Returns null until Init has created the engine.
        /// </summary>
        public DataStruct GetData(string key)
        {
            if (containerEngine != null)
            {
                return this.containerEngine.GetData(key);
            }

            return null;
        }

        public List<ErrorCfg> GetErrorCfgs()
        {
            var errorCfgs = new List<ErrorCfg>();
            errorCfgs.Add(new ErrorCfg { ModuleId = 1176, ErrorId = 8101, Type = ErrorType.T2, Desc = "正在尝试连接顶空,请耐心等待..." });

            return errorCfgs;
        }

        public List<MtdItem> GetMtdItems()
        {
            try
            {
                if (containerEngine != null)
                {
                    return containerEngine.GetMtdItems();
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e);
            }

            return new List<MtdItem>();
        }

        public string GetName()
        {
            return "ContainerEngine";
        }

        public ModuleState GetState()
        {
            try
            {
                if (containerEngine != null)
                {
                    return containerEngine.GetState();
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e);
            }

            return ModuleState.LOST;
        }

        public string GetVersion()
        {
            return "ContainerEngine V1.0.20250826";
        }

        public ContainerConfig GetContainerConfig() => containerEngine?.ContainerConfig;

        public void SaveCfg()
        {
            containerEngine?.SaveCfg();
        }

        /// <summary>
        /// Uses the first configuration path that exists, checking sysCfg before usrCfg; if neither
        /// exists, it passes containerconfig.json from sysCfg's directory, whether or not that file
        /// exists. The call blocks until the engine's asynchronous setup finishes, and any
        /// exception is logged and returns false.
        /// </summary>
        public bool Init(string sysCfg, string usrCfg)
        {
            try
            {
                var filename = string.Empty;
                if (File.Exists(sysCfg))
                {
                    filename = sysCfg;
                }
                else if (File.Exists(usrCfg))
                {
                    filename = usrCfg;
                }
                else
                {
                    filename = Path.Combine(Path.GetDirectoryName(sysCfg), "containerconfig.json");
                }
                // Each call creates a new engine that replaces any earlier one.
                containerEngine = new ContainerEngine();
                return containerEngine.ConfigureContainer(filename).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return false;
        }

        public void Run()
        {
            try
            {
                // Does nothing when Init has not created an engine.
                containerEngine?.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public bool SetDataRange(string key, double Min, double Max)
        {
            try
            {
                if (containerEngine != null)
                {
                    containerEngine.SetDataRange(key, Min, Max);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return false;
        }

        public void SetModules(List<IModule> modules)
        {

        }

        /// <summary>
        /// Returns false without acting on Windows, when no aggregated data point has the given
        /// name, or when the engine is missing. A missing engine or two points with the same name
        /// throw inside the try, and the exception is logged.
        /// </summary>
        public bool SetMtdValue(MtdValue value)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return false;
                }
                var item = containerEngine.DataPointAggregator.AggregatedDataPoints.SingleOrDefault(x => x.Name == value?.Name);
                if (item != null)
                {
                    // A start-run request is refused when value.Time is zero or negative, or when
                    // any listed point in the data pool currently holds true. For example, if
                    // "炉内有瓶" is true, the request returns false and never reaches the engine.
                    if (item.Name == "顶空启动运行")
                    {
                        var checkNameList = new List<string> { "启动运行", "复位", "卸瓶", "卸瓶确认", "炉内有瓶", "正在卸瓶", "振荡选择" };
                        if (value.Time <= 0)
                            return false;
                        if (checkNameList.Any(x => containerEngine.DataPool.DataPoints.Any(y => (y.Name == x && (y.Value is bool z && z)))))
                        {
                            return false;
                        }
                    }

                    // A positive Time on this item writes nothing to the engine; instead the
                    // caller blocks in WaitForSampleInjectionSignal, which returns true.
                    if (item.Name == "顶空进样信号" && value.Time > 0)
                    {
                        return WaitForSampleInjectionSignal();
                    }

                    return containerEngine.SetMtdValue(value);
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Polls every 60 ms with no timeout; it returns early only when another thread clears
        /// IsWaitingForInjection, and it always returns true.
        /// </summary>
        private bool WaitForSampleInjectionSignal()
        {
            // If no point has this name, injectionTiming is null and every read throws inside the
            // try, so polling continues until the flag is cleared.
            var injectionTiming = containerEngine.DataPool.DataPoints.SingleOrDefault(x => x.Name == "进样时间显示");

            IsWaitingForInjection = true;
            while (IsWaitingForInjection)
            {
                try
                {
                    short value = Convert.ToInt16(injectionTiming.Value);
                    // A timing value of 2 or more ends the wait. A value that cannot be converted
                    // to a short is ignored, and polling continues.
                    if (value > 1)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                }

                Thread.Sleep(60);
            }
            IsWaitingForInjection = false;
            return true;
        }

        private bool IsRun { get; set; }

        private RUNState _lastRunState = RUNState.Prepare;
        /// <summary>
        /// Only a non-Run state that arrives directly after Run counts as the end of a run. The
        /// lock makes reading and updating _lastRunState a single step, so two concurrent calls
        /// cannot both see Run as the previous state.
        /// </summary>
        public void SetRunState(RUNState state)
        {
            try
            {
                bool isEndRun = false;
                lock (this)
                {
                    if (state != RUNState.Run && _lastRunState == RUNState.Run)
                        isEndRun = true;
                    _lastRunState = state;
                }
                // When a run ends, any pending injection wait is released and the "复位" point is
                // set to true. Further non-Run calls after that do not repeat this.
                if (isEndRun)
                {
                    IsWaitingForInjection = false;
                    var resetDataPoint = containerEngine.DataPool.DataPoints.SingleOrDefault(x => x.Name == "复位");
                    if (resetDataPoint != null)
                    {
                        resetDataPoint.Value = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns an empty ViewState when the engine is missing or throws.
        /// </summary>
        public ViewState GetMtdView()
        {
            try
            {
                if (containerEngine != null)
                {
                    return containerEngine.GetMtdView();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return new ViewState();
        }

        public List<ModuleIntegrationViewItem> GetViewItems()
        {
            try
            {
                if (containerEngine != null)
                {
                    return containerEngine.GetViewItems();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return new List<ModuleIntegrationViewItem>();
        }

        public event Action<ISignalSources, ListChangedType, ISignalSource> SignalListChanged;
        private List<ISignalSource> _Signals = new List<ISignalSource>();
        /// <summary>
        /// Every read returns the same list instance, so all callers share one list.
        /// </summary>
        public List<ISignalSource> Signals { get => this.GetSignalSources(); }

        private List<ISignalSource> GetSignalSources()
        {
            return _Signals;
        }
    }
}
