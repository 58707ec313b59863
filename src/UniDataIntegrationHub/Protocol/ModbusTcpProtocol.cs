using System;
using System.Collections.Generic;
using System.Linq;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.Shared.Attribute;
using UniDataIntegrationHub.Shared.DataConnector;

namespace UniDataIntegrationHub.Protocol
{
    /// <summary>
    /// Modbus TCP over the connection named by ConnectionName: function 3 reads and function 6
    /// writes one holding register of unit 1, one request and its answer at a time.
    /// </summary>
    [FactoryItem("ModbusTcp")]
    public class ModbusTcpProtocol : IProtocol
    {
        private const byte UnitId = 1;
        private readonly object sync = new object();
        private ProtocolInfo protocolInfo;
        private IConnection connection;
        private ushort transactionId;

        public string Name => protocolInfo?.Name;

        public void Init(ProtocolInfo protocolInfo)
        {
            this.protocolInfo = protocolInfo;
        }

        public void Create(List<IConnection> connections)
        {
            connection = connections.FirstOrDefault(x => x.Name == protocolInfo.ConnectionName);
        }

        public short ReadRegister(int address)
        {
            var answer = Request(3, address, 1);
            return (short)(answer[3] << 8 | answer[4]);
        }

        public void WriteRegister(int address, short value)
        {
            Request(6, address, value);
        }

        /// <summary>
        /// Sends one request and returns its answer from the unit id on; an exception answer throws.
        /// </summary>
        private byte[] Request(byte function, int address, short value)
        {
            lock (sync)
            {
                if (connection is null)
                {
                    throw new InvalidOperationException($"{Name}:未找到连接 {protocolInfo.ConnectionName}!");
                }

                transactionId++;
                connection.Send(new byte[] { (byte)(transactionId >> 8), (byte)transactionId, 0, 0, 0, 6, UnitId, function,
                    (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value });
                var header = connection.Receive(6);
                var answer = connection.Receive(header[4] << 8 | header[5]);
                if (answer[1] != function)
                {
                    throw new InvalidOperationException($"{Name}:Modbus异常应答,功能码{answer[1]},异常码{answer[2]}!");
                }

                return answer;
            }
        }
    }
}
