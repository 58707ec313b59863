/*
 * A data IO's name and the name of the protocol it uses.
 */
namespace UniDataIntegrationHub.Shared.DataIO
{
    public class DataIOInfo
    {
        public string Name { get; set; }
        public string ProtocolName { get; set; }
    }
}
