/*
 * Reads and writes a device's data entries; LoadingPipeline binds it to its protocol after Init.
 */
using System.Collections.Generic;
using UniDataIntegrationHub.Shared.DataIO;

namespace UniDataIntegrationHub.Interfaces
{
    public interface IDataIO
    {
        string Name { get; }

        void Init(DataIOInfo dataIOInfo);

        void LoadingPipeline(List<IProtocol> protocols);

        object Read(DataEntry dataEntry);

        void Write(DataEntry dataEntry, object value);
    }
}
