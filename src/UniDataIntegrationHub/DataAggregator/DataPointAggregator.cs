/*
 * Builds one AggregatedDataPoint for each module data entry from the pool's points, and does so
 * synchronously even though it returns a Task. A point entry with no pool point of its name is
 * dropped. An entry whose ModuleDataPointEntries is null gets an empty point list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.Shared.DataAggregator;

namespace UniDataIntegrationHub.DataAggregator
{
    public class DataPointAggregator
    {
        public List<AggregatedDataPoint> AggregatedDataPoints { get; } = new List<AggregatedDataPoint>();

        /// <summary>
        /// One aggregated point per entry, holding the pool points that its point entries name, in
        /// their order.
        /// </summary>
        public Task CreateModuleDataPoints(IEnumerable<IDataPoint> dataPoints, List<ModuleDataEntry> moduleDataEntries)
        {
            foreach (var moduleDataEntry in moduleDataEntries)
            {
                // Select is lazy; the ToList on the next line fixes the matches at the time of
                // creation.
                var points = moduleDataEntry.ModuleDataPointEntries?.Select(m => dataPoints.FirstOrDefault(x => x.Name == m.Name)).Where(x => x != null);
                AggregatedDataPoints.Add(new AggregatedDataPoint(moduleDataEntry, points?.ToList() ?? new List<IDataPoint>()));
            }

            return Task.CompletedTask;
        }
    }
}
