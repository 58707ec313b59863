using System.Collections.Concurrent;
using System.Linq;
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

            source.SetBaseLine(true);
            foreach (var value in expected)
            {
                source.AddValue(value + 20);
            }
            Assert.True(batches.TryTake(out batch, 5000));
            Assert.Equal(expected, batch);

            source.SetBaseLine(false);
            foreach (var value in expected)
            {
                source.AddValue(value);
            }
            Assert.True(batches.TryTake(out batch, 5000));
            Assert.Equal(expected, batch);
        }
    }
}
