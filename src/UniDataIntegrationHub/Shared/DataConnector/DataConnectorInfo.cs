/*
 * Name, IP address and TCP port of one device connection.
 */
namespace UniDataIntegrationHub.Shared.DataConnector
{
    public class DataConnectorInfo
    {
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
    }
}
