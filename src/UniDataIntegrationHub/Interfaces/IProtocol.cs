/*
 * Reads and writes 16-bit registers by address; Create picks its connection after Init.
 */
using System.Collections.Generic;
using UniDataIntegrationHub.Shared.DataConnector;

namespace UniDataIntegrationHub.Interfaces
{
    public interface IProtocol
    {
        string Name { get; }

        void Init(ProtocolInfo protocolInfo);

        void Create(List<IConnection> connections);

        short ReadRegister(int address);

        void WriteRegister(int address, short value);
    }
}
