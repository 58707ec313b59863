/*
 * Holds one DataPoint for each data entry whose data IO is found, and keeps their values fresh
 * from a background loop. CreateDataPoints pairs each entry with the first IDataIO of the same
 * name. Run then starts a task that refreshes every point in turn and waits 100 ms between passes.
 * A failed read is logged at debug level, and that point keeps its last value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.NLog;
using UniDataIntegrationHub.Shared.DataIO;

namespace UniDataIntegrationHub.DataAcquisitionPool
{
    /// <summary>
    /// The device data points; Run reads every point about every 100 ms in the background.
    /// </summary>
    public class DataPool
    {
        public List<IDataPoint> DataPoints { get; } = new List<IDataPoint>();

        public void CreateDataPoints(List<DataEntry> dataEntries, List<IDataIO> dataIOs)
        {
            foreach (var dataEntry in dataEntries)
            {
                // An entry without a matching IO is skipped with a warning, so DataPoints can be
                // shorter than dataEntries.
                var dataIO = dataIOs.FirstOrDefault(x => x.Name == dataEntry.DataIOName);
                if (dataIO is null)
                {
                    Log.Warn($"{dataEntry.Name}:未找到数据IO {dataEntry.DataIOName}!");
                    continue;
                }

                DataPoints.Add(new DataPoint(dataEntry, dataIO));
            }
        }

        public void Run()
        {
            Task.Run(async () =>
            {
                // The loop has no exit. One pass takes the sum of all read times plus the 100 ms
                // wait.
                while (true)
                {
                    foreach (DataPoint dataPoint in DataPoints)
                    {
                        try
                        {
                            dataPoint.Refresh();
                        }
                        catch (Exception ex)
                        {
                            Log.Debug($"{dataPoint.Name}:读取失败!{ex.Message}");
                        }
                    }

                    await Task.Delay(100);
                }
            });
        }
    }
}
