/*
 * One item: its FactoryItem name, an active flag and raw JSON that JObjectConverterHelp can
 * convert.
 */
using Newtonsoft.Json.Linq;

namespace UniDataIntegrationHub.Shared.Factory
{
    public class FactoryItem
    {
        public string FactoryItemName { get; set; }
        public bool IsActive { get; set; }
        public JObject FactoryItemEntity { get; set; }
    }
}
