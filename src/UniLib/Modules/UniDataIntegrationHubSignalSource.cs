/*
 * Buffers the values of one chromatogram signal and delivers them to listeners in batches.
 * AddValue subtracts the current baseline and queues each value. A background loop started in the
 * constructor drains the queue on every refresh tick, advances BeginTime by the sample spacing for
 * each value, and raises SignalReceived after each full batch, with Datas holding the newest batch
 * at that moment.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniDataIntegrationHub.ModuleIntegration;
using UniLib.DataDef;

namespace UniLib.Modules
{
    class UniDataIntegrationHubSignalSource : ISignalSource
    {
        public UniDataIntegrationHubSignalSource(ChromaSignalConfig chromaSignalConfig)
        {
            this.ChromaSignalConfig = chromaSignalConfig;
            Task.Run(RefreshSignal);
        }

        public string SignalName { get => this.ChromaSignalConfig.SignalName; }

        public long IntervalTime { get => this.ChromaSignalConfig.IntervalTime; }

        public long BeginTime { get => beginTime; }

        private double SignalValue { get; set; }

        public event SignalDataFunc SignalReceived;

        public bool Visible { get; set; } = true;

        public ChromaSignalConfig ChromaSignalConfig { get; set; }

        public double baseline = 0;
        private List<double> datas = new List<double>();
        private List<double> dataList = new List<double>();
        private ConcurrentQueue<double> concurrentQueue = new ConcurrentQueue<double>();
        private long beginTime { get; set; }

        public List<double> Datas { get => dataList; }
        /// <summary>
        /// Turning the baseline on takes the most recent raw value passed to AddValue, but only
        /// once Datas holds at least one value; turning it off resets it to zero. The change
        /// applies only to values added afterwards.
        /// </summary>
        public void SetBaseLine(bool value)
        {
            if (!value)
            {
                baseline = 0;
            }
            else
            {
                if (this.Datas.Count > 0)
                    baseline = SignalValue;
            }
        }

        public void AddValue(double value)
        {
            this.SignalValue = value;
            // The queue is capped: once it holds more than 1000 entries, the oldest is dropped, so
            // it never holds more than 1001.
            if (this.concurrentQueue.Count > 1000)
            {
                concurrentQueue.TryDequeue(out double result);
            }
            this.concurrentQueue.Enqueue(value - this.baseline);
        }

        private async Task RefreshSignal()
        {
            // RefreshInterval is in seconds, so the default of 1.0 drains the queue once per
            // second.
            var interval = TimeSpan.FromSeconds(ChromaSignalConfig.RefreshInterval);
            // With the 50 ms default interval this gives 1000 / 50 = 20 samples per batch; an
            // interval above 1000 ms gives batches of one sample, and 0 ms is taken as 1 ms.
            var counterThreshold = Math.Max(1, (int)(1000 / Math.Max(1, ChromaSignalConfig.IntervalTime)));
            double item;
            var counter = 0;
            while (true)
            {
                while (this.concurrentQueue.TryDequeue(out item))
                {
                    this.beginTime = this.beginTime + ChromaSignalConfig.IntervalTime;
                    this.dataList.Add(item);
                    if (++counter >= counterThreshold)
                    {
                        counter = 0;
                        // Keeps only the last counterThreshold values; with a threshold of 20, a
                        // list of 40 loses its first 20, so listeners see the newest batch.
                        this.dataList.RemoveRange(0, this.dataList.Count - counterThreshold);
                        if (this.SignalReceived != null)
                        {
                            this.SignalReceived(this);
                        }
                    }
                }
                await Task.Delay(interval);
            }
        }
    }
}
