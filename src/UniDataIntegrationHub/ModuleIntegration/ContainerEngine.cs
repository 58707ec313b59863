/*
 * Builds a data-integration container from a JSON configuration file and exposes its aggregated
 * data points to a host module. ConfigureContainer must run first: it loads the configuration,
 * creates connectors, protocol pipelines and data IO objects through named factories, fills the
 * data pool and then builds the aggregated module data points. Start then hands the connection
 * list to every protocol and the protocol list to every data IO before running the pool. The
 * public query and write methods all read DataPointAggregator.AggregatedDataPoints, turning each
 * configured module data entry into method items, view bindings or values.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniDataIntegrationHub.AbstractClass;
using UniDataIntegrationHub.AbstractFactory;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.Shared.DataIO;
using UniDataIntegrationHub.Shared.Factory;
using UniDataIntegrationHub.DataAcquisitionPool;
using System.Linq;
using Newtonsoft.Json;
using UniDataIntegrationHub.NLog;
using UniLib.Modules;
using UniDataIntegrationHub.Shared.DataConnector;
using Microsoft.EntityFrameworkCore;
using UniDataIntegrationHub.DataAggregator;
using IProtocol = UniDataIntegrationHub.Interfaces.IProtocol;
using UniDataIntegrationHub.ReflexHelp;
using UniDataIntegrationHub.Shared.Attribute;
using System.Numerics;
using UniDataIntegrationHub.Shared.DataAggregator;
using UniLib.DataDef;
namespace UniDataIntegrationHub.ModuleIntegration
{
    public class ContainerEngine : InstanceHelp
    {
        /// <summary>
        /// Set only after LoadConfigurationAsync succeeds, so SaveCfg has no target until
        /// ConfigureContainer has loaded a file.
        /// </summary>
        private string _configFilePath;


        /// <summary>
        /// Not assigned by the constructor, so it stays null unless set from elsewhere.
        /// </summary>
        internal List<IState> States { get; set; } = null;

        /// <summary>
        /// Null until a load succeeds. A failed parse also leaves it null, replacing any
        /// configuration loaded earlier.
        /// </summary>
        internal ContainerConfig ContainerConfig { get; set; } = null;

        /// <summary>
        /// Filled by ConfigureConnector and later passed whole to each protocol in Start.
        /// </summary>
        internal List<IConnection> Connections { get; set; } = null;

        /// <summary>
        /// Filled by ConfigureProtocol and passed whole to each data IO in Start.
        /// </summary>
        internal List<IProtocol> Protocols { get; set; } = null;



        /// <summary>
        /// Filled by ConfigureDataIO and read by CreateDataPool, so it must be complete before the
        /// pool is created.
        /// </summary>
        internal List<IDataIO> DataIOs { get; set; } = null;

        public DataPool DataPool { get; set; }



        
        /// <summary>
        /// Holds the aggregated points that GetMtdItems, GetMtdView, GetViewItems, SetMtdValue and
        /// GetData work on.
        /// </summary>
        internal DataPointAggregator DataPointAggregator { get; set; }

        /// <summary>
        /// Creates the lists here so the configure methods can add to them straight away.
        /// ContainerConfig and the file path still start empty.
        /// </summary>
        internal ContainerEngine()
        {
            Connections = new List<IConnection>();
            Protocols = new List<IProtocol>();
            DataIOs = new List<IDataIO>();
            DataPool = new DataPool();
            DataPointAggregator = new DataPointAggregator();
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        /// <returns></returns>
        public bool SaveCfg()
        {


            // Writing needs both a loaded path and a file that still exists at it. A missing file
            // is never created here; the method logs a warning and returns false.
            if (string.IsNullOrWhiteSpace(_configFilePath))
            {

                Log.Warn("配置文件路径不能为空!!!");
            }
            else if (!System.IO.File.Exists(_configFilePath))
            {
                Log.Warn("配置文件不存在!!!");
            }
            else
            {
                // Overwrites the whole file with the current in-memory configuration, serialized
                // with default Newtonsoft settings, so edits made to ContainerConfig are what get
                // persisted.
                System.IO.File.WriteAllText(_configFilePath, JsonConvert.SerializeObject(ContainerConfig));
                return true;
            }

            return false;

        }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <returns></returns>
        private ValueTask<bool> LoadConfigurationAsync(string configFilePath)
        {
            // Runs synchronously and only wraps its result in a ValueTask. Invalid JSON makes
            // JsonConvert throw, and the exception reaches ConfigureContainer.
            if (string.IsNullOrWhiteSpace(configFilePath))
            {


                Log.Warn("配置文件路径不能为空!!!");
                
            }
            else if (!System.IO.File.Exists(configFilePath))
            {


                Log.Warn("配置文件未找到!!!");
            }
            else
            {
                //从文件中加载读取配置
                ContainerConfig = JsonConvert.DeserializeObject<ContainerConfig>(System.IO.File.ReadAllText(configFilePath));
                // The result is assigned before it is checked, so a file that deserializes to null
                // clears any earlier configuration.
                if (ContainerConfig == null)
                {
                    Log.Warn("配置文件转换失败!!!");
                }
                else
                {
                    return ValueTask.FromResult(true);

                }
            }

            return ValueTask.FromResult(false);
        }
        /// <summary>
        /// 
        /// Configuration container
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> ConfigureContainer(string configFilePath)
        {
            // A false result skips all configuration and leaves _configFilePath unchanged.
            if (await LoadConfigurationAsync(configFilePath))
            {
                _configFilePath = configFilePath;
                //异步加载各种配置
                await Task.WhenAll(ConfigureConnector(),
                   ConfigureProtocol(),
                   ConfigureDataIO(),
                   CreateDataPool());

                // Connectors, protocols and data IO objects may already be created when this
                // returns false because ModuleDataEntries is missing.
                if(ContainerConfig?.ModuleDataEntries != null)
                {
                    await DataPointAggregator.CreateModuleDataPoints(DataPool.DataPoints, ContainerConfig.ModuleDataEntries);
                    return true;
                }
            }

            return false;
        }


        internal Task Start()
        {
            // Connections are handed to protocols, and protocols to data IO objects, in that
            // order, so every object receives the fully built list from the earlier stage.
            Connections.ForEach(async x => await x.ConnectAsync());
            Protocols.ForEach(x => x.Create(Connections));
            DataIOs.ForEach(x => x.LoadingPipeline(Protocols));

            // The pool starts only after every data IO has loaded its pipeline.
            DataPool.Run();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Configuration connector
        /// </summary>
        /// <returns></returns>
        private Task ConfigureConnector()
        {
            string factoryName = "ConnectionFactory";
            // Where never returns null, so this check only catches a missing FactoryCfg or
            // FactoryInfos. An empty match logs nothing and adds no connections.
            var connectionFactories = ContainerConfig?.FactoryCfg?.FactoryInfos?.Where(x => x.FactoryName == factoryName);
            if (connectionFactories is null)
            {
                Log.Warn($"{factoryName}:未找到连接器工厂配置!");
                return Task.CompletedTask;
            }

            foreach (var connectionFactoryInfo in connectionFactories)
            {
                // Only the connector path checks IsActive on the factory info and its items.
                // ConfigureProtocol and ConfigureDataIO build every named item.
                if (!connectionFactoryInfo.IsActive)
                {
                    Log.Info($"{factoryName}:{connectionFactoryInfo.FactoryName}未激活!");
                    continue;
                }

                // The same factory name is looked up for every matching info, so each info
                // resolves to the same factory.
                IUniFactory<IConnection> factory = FactoryProducer.GetFactory<IConnection>(factoryName);
                if (factory is null)
                {
                    Log.Warn($"{factoryName}:获取指定的连接器工厂失败!");
                    continue;
                }

                // Any failure for one item logs a warning and skips only that item. The other
                // items in the list are still built.
                connectionFactoryInfo.FactoryItems?.ForEach(x =>
                {
                    if (!x.IsActive)
                    {
                        Log.Info($"{factoryName}:{x.FactoryItemName}子项未激活!");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(x.FactoryItemName))
                    {
                        Log.Warn($"{factoryName}:工厂项目名称为空!");
                        return;
                    }

                    IConnection item = factory.GetsObject(x.FactoryItemName);
                    if (item is null)
                    {
                        Log.Warn($"{x.FactoryItemName}:获取指定的工厂项目失败!");
                        return;
                    }

                    // A null conversion result skips the item before Init, so no uninitialized
                    // connection reaches the list.
                    var dataConnectorInfo = jObjectConverterHelp.Convert<DataConnectorInfo>(x.FactoryItemEntity);

                    if (dataConnectorInfo is null)
                    {
                        Log.Warn($"{x.FactoryItemName}:数据连接器的信息异常!");
                        return;
                    }

                    // Handlers are attached after Init and after the item joins Connections, so a
                    // status event raised during Init is not handled here.
                    item.Init(dataConnectorInfo);
                    this.Connections.Add(item);
                    // Every connection reports into the same module/error pair (1176, 8101).
                    // Raising is skipped when the ErrorHandler status already has an entry for
                    // that pair, which avoids repeated UpdateError calls.
                    item.RaiseStatusChanged += (a, b) =>
                    {
                        if (!UniLib.Modules.ErrorHandler.GetInstance().Status.Any(s => s.Cfg.ModuleId == 1176 && s.Cfg.ErrorId == 8101))
                        {
                            UniLib.Modules.ErrorHandler.GetInstance().UpdateError(1176, 8101, true);
                        }
                    };
                    // Only a bool sender is acted on: true clears the pair if an entry exists,
                    // false raises it if none exists. Because all connections share the pair, the
                    // latest change from any connection decides its state.
                    item.StatusChanged += (a, b) =>
                    {
                        if (a is bool state)
                        {
                            if (state)
                            {
                                if (UniLib.Modules.ErrorHandler.GetInstance().Status.Any(s => s.Cfg.ModuleId == 1176 && s.Cfg.ErrorId == 8101))
                                {
                                    UniLib.Modules.ErrorHandler.GetInstance().UpdateError(1176, 8101, false);
                                }
                            }
                            else
                            {
                                if (!UniLib.Modules.ErrorHandler.GetInstance().Status.Any(s => s.Cfg.ModuleId == 1176 && s.Cfg.ErrorId == 8101))
                                {
                                    UniLib.Modules.ErrorHandler.GetInstance().UpdateError(1176, 8101, true);
                                }
                            }
                        }
                    };


                });
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Configuration protocol
        /// </summary>
        /// <returns></returns>
        private Task ConfigureProtocol()
        {
            string factoryName = "ProtocolFactory";
            // As with connectors, the null check only catches a missing configuration chain. An
            // empty match is silent.
            var protocolFactories = ContainerConfig?.FactoryCfg?.FactoryInfos?.Where(x => x.FactoryName == factoryName);
            if (protocolFactories is null)
            {
                Log.Warn($"{factoryName}:未找到协议管道工厂配置!");
                return Task.CompletedTask;
            }
            foreach (var protocolFactoryInfo in protocolFactories)
            {
                IUniFactory<IProtocol> factory = FactoryProducer.GetFactory<IProtocol>(factoryName);
                if (factory is null)
                {
                    Log.Warn($"{factoryName}:获取指定的协议管道工厂失败!");
                    continue;
                }
                protocolFactoryInfo.FactoryItems?.ForEach(x =>
                {
                    // Items with a blank name are skipped before the factory is asked for them.
                    if (string.IsNullOrWhiteSpace(x.FactoryItemName))
                    {
                        Log.Warn($"{factoryName}:工厂项目名称为空!");
                        return;
                    }
                    IProtocol item = factory.GetsObject(x.FactoryItemName);

                    if (item is null)
                    {
                        Log.Warn($"{x.FactoryItemName}:获取指定的工厂项目失败!");
                        return;
                    }

                    // A null conversion result drops the item, so Protocols holds only initialized
                    // pipelines.
                    var protocolInfo = jObjectConverterHelp.Convert<ProtocolInfo>(x.FactoryItemEntity);


                    if (protocolInfo is null)
                    {
                        Log.Warn($"{x.FactoryItemName}:协议管道的信息异常!");
                        return;
                    }

                    item.Init(protocolInfo);
                    this.Protocols.Add(item);
                });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Configuration data IO
        /// </summary>
        /// <returns></returns>
        private Task ConfigureDataIO()
        {
            string factoryName = "DataIOFactory";
            // Same lookup rule as the other factories: null only when the configuration chain is
            // missing.
            var dataIOFactories = ContainerConfig?.FactoryCfg?.FactoryInfos?.Where(x => x.FactoryName == factoryName);
            if (dataIOFactories is null)
            {
                Log.Warn($"{factoryName}:未找到数据IO工厂配置!");
                return Task.CompletedTask;

            }

            foreach (var dataIOFactoryInfo in dataIOFactories)
            {
                IUniFactory<IDataIO> factory = FactoryProducer.GetFactory<IDataIO>(factoryName);
                if (factory is null)
                {
                    Log.Warn($"{factoryName}:获取指定的数据IO工厂失败!");
                    continue;
                }

                dataIOFactoryInfo.FactoryItems?.ForEach(x =>
                {
                    if (string.IsNullOrWhiteSpace(x.FactoryItemName))
                    {
                        Log.Warn($"{factoryName}:工厂项目名称为空!");
                        return;
                    }
                    IDataIO item = factory.GetsObject(x.FactoryItemName);

                    if (item is null)
                    {
                        Log.Warn($"{x.FactoryItemName}:获取指定的工厂项目失败!");
                        return;
                    }

                    // A null conversion result drops the item before Init, and the warning reused
                    // from the protocol path is logged.
                    var dataIOInfo = jObjectConverterHelp.Convert<DataIOInfo>(x.FactoryItemEntity);


                    if (dataIOInfo is null)
                    {
                        Log.Warn($"{x.FactoryItemName}:协议管道的信息异常!");
                        return;
                    }

                    item.Init(dataIOInfo);
                    this.DataIOs.Add(item);

                    

                });
            }

            return Task.CompletedTask;
        }

        


        


        private Task CreateDataPool()
        {
            // When DataEntries is missing, the pool gets no points, but ConfigureContainer can
            // still return true.
            if(ContainerConfig?.DataEntries == null)
            {
                Log.Warn("配置文件的数据项为空!");
                return Task.CompletedTask;
            }
           
            // Points are bound to the data IO objects that exist at this moment, which is why this
            // step must follow ConfigureDataIO.
            DataPool.CreateDataPoints(ContainerConfig.DataEntries,DataIOs);
            return Task.CompletedTask;
        }


        /// <summary>
        /// Passed as a delegate to GetTransformedValue. It receives the aggregated point's source
        /// object and returns null for anything that is not a ModuleDataEntry.
        /// </summary>
        private MtdItem GetMtdItem(Object obj,IEnumerable<IDataPoint> dataPoints)
        {
            if (obj is ModuleDataEntry info)
            {
                MtdItem ret = new MtdItem()
                {
                    Name = info.Name,
                    Context = info.Description
                };
                // SetPositive is tested first, so an entry flagged with both SetPositive and
                // OverwritePositive becomes a Send item.
                if (info.DataPositionType.HasFlag(DataPositionType.SetPositive))
                {
                    ret.Location = MtdItemLoc.Send;

                    info.ModuleDataPointEntries?.ForEach(m =>
                    {
                        // Only entries marked IsExplicitParameter become parameters. The others
                        // still belong to the point but are left out of the method item.
                        if (m.IsExplicitParameter)
                        {
                            ret.Params.Add(new MtdItem.ParamDef()
                            {
                                Name = m.Name, Defvalue = m.Defvalue, MaxValue = m.MaxValue, MinValue = m.MinValue, Unit = m.Unit,
                                Type = m.Type
                            });
                            
                        }
                    });
                    
                    return ret;
                }
                else if (info.DataPositionType.HasFlag(DataPositionType.OverwritePositive))
                {
                    ret.Location = MtdItemLoc.Reply;

                    info.ModuleDataPointEntries?.ForEach(m =>
                    {
                        if (m.IsExplicitParameter)
                        {
                            ret.Params.Add(new MtdItem.ParamDef()
                            {
                                Name = m.Name,
                                Defvalue = m.Defvalue,
                                MaxValue = m.MaxValue,
                                MinValue = m.MinValue,
                                Unit = m.Unit,
                                Type = m.Type
                            });
                        }
                    });
                    
                    return ret;
                    
                }
                else
                {
                    // Entries with neither flag produce null, which GetMtdItems logs and skips.
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// 用于升级
        /// </summary>
        /// <returns></returns>
        public List<MtdItem> GetMtdItems()
        {

            // The result follows the order of AggregatedDataPoints, minus the points that could
            // not be turned into a method item.
            List<MtdItem> mtdItems = new List<MtdItem>();

            foreach (var aggregatedDataPoint in DataPointAggregator.AggregatedDataPoints)
            {
                var mtdItem = aggregatedDataPoint.GetTransformedValue<MtdItem>(GetMtdItem);
                if (mtdItem is null)
                {
                    Log.Warn($"{aggregatedDataPoint.Name}:转成MtdItem失败!!!");
                    continue;
                }

                mtdItems.Add(mtdItem);
            }
            
            return mtdItems;
        }

        /// <summary>
        /// 获取展示界面
        /// </summary>
        /// <param name="moduleDataPointEntry"></param>
        /// <returns></returns>
        private string GetElement(ModuleDataPointEntry moduleDataPointEntry)
        {
            // The comparison is exact and case-sensitive: "bool" gives Checked, while "Bool",
            // "boolean" or null give Text.
            if (moduleDataPointEntry.Type == "bool")
            {
                return "Checked";
            }
            else
            {
                return "Text";
            }
        }

        private string GetViewItem_Type(ModuleDataPointEntry moduleDataPointEntry)
        {
            // Matches GetElement: only the exact string "bool" maps to mBool, and every other type
            // is shown as mDouble.
            if (moduleDataPointEntry.Type == "bool")
            {
                return "mBool";
            }
            else
            {
                return "mDouble";
            }
        }

        private string GetCtrlName(ModuleDataEntry moduleDataEntry, ModuleDataPointEntry moduleDataPointEntry)
        {
            // Joins the names with an underscore, e.g. entry "Pump" and point "Speed" give
            // "Pump_Speed". Different pairs can collide, such as "A_B"+"C" and "A"+"B_C".
            return moduleDataEntry.Name + "_" + moduleDataPointEntry.Name;
        }
        /// <summary>
        /// Always returns a list, never null: a non-ModuleDataEntry or an entry without either
        /// negative flag yields an empty list.
        /// </summary>
        private List<ViewItem> GetMtdView(Object obj , IEnumerable<IDataPoint> dataPoints)
        {
            List<ViewItem> viewItems = new List<ViewItem>();

            if (obj is ModuleDataEntry moduleDataEntry)
            {
                // Either ReadNegative or OverwriteNegative qualifies, so this view includes more
                // entries than GetViewItems, which accepts only OverwriteNegative.
                if (moduleDataEntry.DataPositionType.HasFlag(DataPositionType.ReadNegative) || moduleDataEntry.DataPositionType.HasFlag(DataPositionType.OverwriteNegative))
                {
                    moduleDataEntry.ModuleDataPointEntries?.ForEach(x =>
                    {
                       
                            // One view item is made per point entry, with no IsExplicitParameter
                            // filter, unlike GetMtdItem.
                            ViewItem item = new ViewItem()
                            {
                                name = moduleDataEntry.Name,
                                subname = x.Name,
                                ctrlname = GetCtrlName(moduleDataEntry,x),
                                element = GetElement(x),
                                type = GetViewItem_Type(x)
                            };
                            viewItems.Add(item);
                        
                    });
                }
            }

            return viewItems;
        }

        public ViewState GetMtdView()
        {
            ViewState viewState = new ViewState();
            foreach (var aggregatedDataPoint in DataPointAggregator.AggregatedDataPoints)
            {
                // The delegate itself never returns null, so the warning fires only when
                // GetTransformedValue gives null. Empty lists add nothing.
                List<ViewItem> viewItems = aggregatedDataPoint.GetTransformedValue<List<ViewItem>>(GetMtdView);
                if (viewItems is null)
                {
                    Log.Warn($"{aggregatedDataPoint.Name}:转成MtdItem失败!!!");
                    continue;
                }
                
                viewState.BindList.AddRange(viewItems);
            }

            return viewState;
        }


        public ModuleState GetState()
        {
            // Returns Run as a constant, whatever the state of connections or the pool.
            return ModuleState.Run;
        }
        public bool SetDataRange(string key,double Min,double Max)
        {
            // Returns false for every key and range without changing anything.
            return false;
        }

        public bool SetMtdValue(MtdValue value)
        {
            // SingleOrDefault throws InvalidOperationException when more than one aggregated point
            // accepts the value. When none accepts it, the method returns false without logging.
            var aggregatedDataPoint =
                this.DataPointAggregator.AggregatedDataPoints.SingleOrDefault(x => x.IsValid(value));

            if (aggregatedDataPoint is null)
            {
                return false;
            }

            Log.Debug(JsonConvert.SerializeObject(value));

            // The result is whatever the matched point's SetValue reports.
            return aggregatedDataPoint.SetValue(value);
        }

        public DataStruct GetData(string key)
        {
            // Matching is by exact name, and the first point with that name wins if names repeat.
            var aggregatedDataPoint =
                this.DataPointAggregator.AggregatedDataPoints.FirstOrDefault(x => x.Name == key);

            if (aggregatedDataPoint is null)
            {
                return null;
            }

            return new DataStruct()
            {
                Name = key,
                Value = Convert.ToDouble(aggregatedDataPoint.GetValue())
            };
        }

        public List<Shared.ModuleIntegrationViewItem> GetViewItems()
        {
            List<Shared.ModuleIntegrationViewItem> ret = new List<Shared.ModuleIntegrationViewItem>();


            foreach (var aggregatedDataPoint in DataPointAggregator.AggregatedDataPoints)
            {
                // Uses the private overload below as the transform. Points whose transform gives
                // null are logged and skipped.
                List<Shared.ModuleIntegrationViewItem> viewItems = aggregatedDataPoint.GetTransformedValue<List<Shared.ModuleIntegrationViewItem>>(GetViewItems);
                if (viewItems is null)
                {
                    Log.Warn($"{aggregatedDataPoint.Name}:转成MtdItem失败!!!");
                    continue;
                }

                ret.AddRange(viewItems);
            }

            return ret;
        }

        /// <summary>
        /// Like the private GetMtdView, but only OverwriteNegative entries qualify, and each item
        /// also carries the point's Unit. The result is never null.
        /// </summary>
        private List<Shared.ModuleIntegrationViewItem> GetViewItems(Object obj, IEnumerable<IDataPoint> dataPoints)
        {
            List<Shared.ModuleIntegrationViewItem> viewItems = new List<Shared.ModuleIntegrationViewItem>();

            if (obj is ModuleDataEntry moduleDataEntry)
            {
                if (moduleDataEntry.DataPositionType.HasFlag(DataPositionType.OverwriteNegative))
                {
                    moduleDataEntry.ModuleDataPointEntries?.ForEach(x =>
                    {
                        Shared.ModuleIntegrationViewItem item = new Shared.ModuleIntegrationViewItem()
                        {
                            name = moduleDataEntry.Name,
                            subname = x.Name,
                            ctrlname = GetCtrlName(moduleDataEntry, x),
                            element = GetElement(x),
                            type = GetViewItem_Type(x),
                            Unit = x.Unit
                        };
                        viewItems.Add(item);
                    });
                }
            }

            return viewItems;
        }
    }
}
