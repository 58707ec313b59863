using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.Shared.DataIO;

namespace UniDataIntegrationHub.DataAcquisitionPool
{
    /// <summary>
    /// Value is the last value read (bool for "bool" entries, short otherwise); setting it writes
    /// through the data IO, and a failed write throws.
    /// </summary>
    public class DataPoint : IDataPoint
    {
        private readonly DataEntry dataEntry;
        private readonly IDataIO dataIO;
        private object value;

        public DataPoint(DataEntry dataEntry, IDataIO dataIO)
        {
            this.dataEntry = dataEntry;
            this.dataIO = dataIO;
        }

        public string Name => dataEntry.Name;

        public object Value
        {
            get => value;
            set => dataIO.Write(dataEntry, value);
        }

        internal void Refresh()
        {
            value = dataIO.Read(dataEntry);
        }
    }
}
