/*
 * Groups what a container engine is configured from: a factory configuration and two lists of data
 * entries, all left null until set.
 */
using System.Collections.Generic;
using UniDataIntegrationHub.Shared.DataAggregator;
using UniDataIntegrationHub.Shared.DataIO;
using UniDataIntegrationHub.Shared.Factory;

namespace UniDataIntegrationHub.ModuleIntegration
{
    public class ContainerConfig
    {
        public FactoryCfg FactoryCfg { get; set; }
        public List<DataEntry> DataEntries { get; set; }
        public List<ModuleDataEntry> ModuleDataEntries { get; set; }
    }
}
