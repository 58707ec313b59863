/*
 * One module-level data item made up of point entries. AggregatedDataPoint matches these point
 * entries to pool points by name.
 */
using System.Collections.Generic;

namespace UniDataIntegrationHub.Shared.DataAggregator
{
    public class ModuleDataEntry
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DataPositionType DataPositionType { get; set; }
        public List<ModuleDataPointEntry> ModuleDataPointEntries { get; set; }
    }
}
