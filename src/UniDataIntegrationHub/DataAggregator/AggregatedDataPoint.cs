/*
 * Ties one module data entry to the pool points that its point entries name, and moves values
 * between them. SetValue writes every point from an MtdValue, GetValue reads the first point, and
 * GetTransformedValue hands the entry and the points to a function the caller supplies. IsValid
 * checks by name that an MtdValue is meant for this entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.Shared.DataAggregator;
using UniLib.DataDef;

namespace UniDataIntegrationHub.DataAggregator
{
    /// <summary>
    /// A module data entry with the pool points of its point entries.
    /// </summary>
    public class AggregatedDataPoint
    {
        private readonly ModuleDataEntry moduleDataEntry;
        private readonly List<IDataPoint> dataPoints;

        public AggregatedDataPoint(ModuleDataEntry moduleDataEntry, List<IDataPoint> dataPoints)
        {
            this.moduleDataEntry = moduleDataEntry;
            this.dataPoints = dataPoints;
        }

        public string Name => moduleDataEntry.Name;

        public T GetTransformedValue<T>(Func<object, IEnumerable<IDataPoint>, T> transform)
        {
            return transform(moduleDataEntry, dataPoints);
        }

        public bool IsValid(MtdValue value)
        {
            return value?.Name == Name;
        }

        /// <summary>
        /// Writes every point: an explicit parameter from the given values when present, else
        /// the point entry's default.
        /// </summary>
        public bool SetValue(MtdValue value)
        {
            foreach (var dataPoint in dataPoints)
            {
                // When DataPointAggregator builds this object, each point was chosen by one of
                // these entry names, so First always finds a match.
                var entry = moduleDataEntry.ModuleDataPointEntries.First(x => x.Name == dataPoint.Name);
                // Example: a Temp entry with IsExplicitParameter and Values {Temp: 80} writes 80.
                // Without the flag or without the key, it writes Defvalue.
                if (entry.IsExplicitParameter && value.Values.TryGetValue(entry.Name, out double explicitValue))
                {
                    dataPoint.Value = explicitValue;
                }
                else
                {
                    dataPoint.Value = entry.Defvalue;
                }
            }

            // The result is always true; a failed write throws from the DataPoint setter instead.
            return true;
        }

        public object GetValue()
        {
            return dataPoints.FirstOrDefault()?.Value;
        }
    }
}
