/*
 * A protocol's name and the name of the connection it uses.
 */
namespace UniDataIntegrationHub.Shared.DataConnector
{
    public class ProtocolInfo
    {
        public string Name { get; set; }
        public string ConnectionName { get; set; }
    }
}
