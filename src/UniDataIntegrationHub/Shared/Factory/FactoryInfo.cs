/*
 * A factory named as FactoryProducer accepts it, with an active flag and its items.
 */
using System.Collections.Generic;

namespace UniDataIntegrationHub.Shared.Factory
{
    public class FactoryInfo
    {
        public string FactoryName { get; set; }
        public bool IsActive { get; set; }
        public List<FactoryItem> FactoryItems { get; set; }
    }
}
