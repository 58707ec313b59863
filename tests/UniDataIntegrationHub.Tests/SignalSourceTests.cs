/*
 * Tests UniDataIntegrationHubSignalSource, which collects samples passed to AddValue and publishes
 * them in batches through SignalReceived, or keeps them in Datas when no handler is attached. The
 * expected batch sizes work out to one second of samples: 1000 / 50 ms gives 20, 2000 ms still
 * gives at least 1, and an interval of 0 gives 1000.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UniDataIntegrationHub.ModuleIntegration;
using UniLib.Modules;
using Xunit;

namespace UniDataIntegrationHub.Tests
{
    public class SignalSourceTests
    {
        [Fact]
        public void SamplesArePublishedInBatchesLessTheBaseline()
        {
            // With 50 ms samples, 20 values fill exactly one batch.
            var source = new UniDataIntegrationHubSignalSource(new ChromaSignalConfig { IntervalTime = 50, RefreshInterval = 0.02 });
            var batches = new BlockingCollection<double[]>();
            source.SignalReceived += s => batches.Add(s.Datas.ToArray());
            var expected = Enumerable.Range(1, 20).Select(x => (double)x).ToArray();

            foreach (var value in expected)
            {
                source.AddValue(value);
            }
            Assert.True(batches.TryTake(out var batch, 5000));
            Assert.Equal(expected, batch);

            // The values that follow are 21 to 40 and come out as 1 to 20, so the baseline taken
            // here is 20, the last value added before the call.
            source.SetBaseLine(true);
            foreach (var value in expected)
            {
                source.AddValue(value + 20);
            }
            Assert.True(batches.TryTake(out batch, 5000));
            Assert.Equal(expected, batch);

            // Switching the baseline off publishes the raw values again.
            source.SetBaseLine(false);
            foreach (var value in expected)
            {
                source.AddValue(value);
            }
            Assert.True(batches.TryTake(out batch, 5000));
            Assert.Equal(expected, batch);
        }

        [Fact]
        public void WithoutSubscriberOnlyTheLatestBatchIsKept()
        {
            var source = new UniDataIntegrationHubSignalSource(new ChromaSignalConfig { IntervalTime = 50, RefreshInterval = 0.02 });
            for (int i = 1; i <= 100; i++)
            {
                source.AddValue(i);
            }
            // BeginTime reaches 100 × 50 = 5000 once all 100 samples have been consumed into
            // batches.
            Assert.True(SpinWait.SpinUntil(() => source.BeginTime == 100 * 50, 5000));
            // The short sleep lets any publishing still in progress finish before Datas is read.
            Thread.Sleep(100);
            // Only the last batch, 81 to 100, remains without a subscriber.
            Assert.Equal(Enumerable.Range(81, 20).Select(x => (double)x), source.Datas);
        }

        [Theory]
        [InlineData(2000, 1)]
        [InlineData(0, 1000)]
        public void IntervalsOfOverASecondOrZeroStillPublish(long intervalTime, int batchSize)
        {
            var source = new UniDataIntegrationHubSignalSource(new ChromaSignalConfig { IntervalTime = intervalTime, RefreshInterval = 0.02 });
            var batches = new BlockingCollection<double[]>();
            source.SignalReceived += s => batches.Add(s.Datas.ToArray());
            for (int i = 1; i <= batchSize; i++)
            {
                source.AddValue(i);
            }
            Assert.True(batches.TryTake(out var batch, 5000));
            Assert.Equal(Enumerable.Range(1, batchSize).Select(x => (double)x), batch);
        }
    }
}
