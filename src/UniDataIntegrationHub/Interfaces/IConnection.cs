using System;
using System.Threading.Tasks;
using UniDataIntegrationHub.Shared.DataConnector;

namespace UniDataIntegrationHub.Interfaces
{
    /// <summary>
    /// A byte stream to a device; RaiseStatusChanged tells that connecting began, StatusChanged
    /// carries the new state as a bool sender.
    /// </summary>
    public interface IConnection
    {
        string Name { get; }

        event EventHandler RaiseStatusChanged;

        event EventHandler StatusChanged;

        void Init(DataConnectorInfo dataConnectorInfo);

        Task ConnectAsync();

        void Send(byte[] data);

        byte[] Receive(int count);
    }
}
