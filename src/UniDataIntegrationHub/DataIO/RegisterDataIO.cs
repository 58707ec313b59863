/*
 * Maps data entries to single holding registers through a protocol found by name. LoadingPipeline
 * must run after Init and takes the first protocol whose Name equals ProtocolName. If none
 * matches, only a warning is logged, and Read and Write then throw NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.NLog;
using UniDataIntegrationHub.Shared.Attribute;
using UniDataIntegrationHub.Shared.DataIO;

namespace UniDataIntegrationHub.DataIO
{
    /// <summary>
    /// One holding register per entry at its Address, over the protocol named by ProtocolName;
    /// "bool" reads as register != 0 and writes true as 1.
    /// </summary>
    [FactoryItem("ModbusRegister")]
    public class RegisterDataIO : IDataIO
    {
        private DataIOInfo dataIOInfo;
        private IProtocol protocol;

        public string Name => dataIOInfo?.Name;

        public void Init(DataIOInfo dataIOInfo)
        {
            this.dataIOInfo = dataIOInfo;
        }

        public void LoadingPipeline(List<IProtocol> protocols)
        {
            protocol = protocols.FirstOrDefault(x => x.Name == dataIOInfo.ProtocolName);
            if (protocol is null)
            {
                Log.Warn($"{Name}:未找到协议管道 {dataIOInfo.ProtocolName}!");
            }
        }

        public object Read(DataEntry dataEntry)
        {
            short value = protocol.ReadRegister(dataEntry.Address);
            // Example: a register holding 5 reads as true for a "bool" entry, and 0 reads as
            // false; other types get the short itself, boxed.
            return dataEntry.Type == "bool" ? (object)(value != 0) : value;
        }

        public void Write(DataEntry dataEntry, object value)
        {
            // Convert.ToInt16 turns true into 1 and throws OverflowException for values outside
            // -32768..32767, such as 40000.
            protocol.WriteRegister(dataEntry.Address, Convert.ToInt16(value));
        }
    }
}
