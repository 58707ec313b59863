/*
 * Keeps one TCP client to the configured device and reconnects it in the background after any
 * failed exchange. ConnectAsync raises RaiseStatusChanged, loops until a connect succeeds, stores
 * the client and raises StatusChanged with true as sender. Send and Receive run their stream
 * action through Exchange. On any exception, Exchange drops and disposes the client, raises
 * StatusChanged with false, starts ConnectAsync without awaiting it and rethrows. Until the new
 * client is stored, every exchange throws InvalidOperationException.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using UniDataIntegrationHub.Interfaces;
using UniDataIntegrationHub.NLog;
using UniDataIntegrationHub.Shared.Attribute;
using UniDataIntegrationHub.Shared.DataConnector;

namespace UniDataIntegrationHub.DataConnector
{
    /// <summary>
    /// TCP client to Ip:Port. A failed exchange closes the socket, raises StatusChanged with false
    /// and connects again.
    /// </summary>
    [FactoryItem("Tcp")]
    public class TcpConnection : IConnection
    {
        private DataConnectorInfo dataConnectorInfo;
        /// <summary>
        /// volatile, so that a client stored by the reconnect task is seen by the threads that call
        /// Send and Receive.
        /// </summary>
        private volatile TcpClient client;

        public string Name => dataConnectorInfo?.Name;

        public event EventHandler RaiseStatusChanged;

        public event EventHandler StatusChanged;

        public void Init(DataConnectorInfo dataConnectorInfo)
        {
            this.dataConnectorInfo = dataConnectorInfo;
        }

        /// <summary>
        /// Retries every second until connected, then raises StatusChanged with true; never throws.
        /// </summary>
        public async Task ConnectAsync()
        {
            RaiseStatusChanged?.Invoke(this, EventArgs.Empty);
            while (true)
            {
                // A fresh TcpClient is made for each attempt because a failed one is disposed. The
                // 3 s timeouts make a stalled read or write throw into Exchange's reconnect path.
                var tcpClient = new TcpClient { ReceiveTimeout = 3000, SendTimeout = 3000 };
                try
                {
                    await tcpClient.ConnectAsync(dataConnectorInfo.Ip, dataConnectorInfo.Port);
                    client = tcpClient;
                    break;
                }
                catch (Exception)
                {
                    tcpClient.Dispose();
                    await Task.Delay(1000);
                }
            }

            Log.Info($"{Name}:已连接 {dataConnectorInfo.Ip}:{dataConnectorInfo.Port}");
            StatusChanged?.Invoke(true, EventArgs.Empty);
        }

        public void Send(byte[] data)
        {
            Exchange(stream => stream.Write(data, 0, data.Length));
        }

        public byte[] Receive(int count)
        {
            var buffer = new byte[count];
            Exchange(stream => stream.ReadExactly(buffer));
            return buffer;
        }

        private void Exchange(Action<NetworkStream> action)
        {
            // The local copy keeps the same client for the whole exchange, even if another failure
            // sets the field to null meanwhile.
            var current = client ?? throw new InvalidOperationException($"{Name}:连接未建立!");
            try
            {
                action(current.GetStream());
            }
            catch (Exception ex)
            {
                Log.Warn($"{Name}:连接断开!{ex.Message}");
                client = null;
                current.Dispose();
                StatusChanged?.Invoke(false, EventArgs.Empty);
                _ = ConnectAsync();
                throw;
            }
        }
    }
}
