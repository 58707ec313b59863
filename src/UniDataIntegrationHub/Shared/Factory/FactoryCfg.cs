/*
 * The factory configurations, with one entry for each factory.
 */
using System.Collections.Generic;

namespace UniDataIntegrationHub.Shared.Factory
{
    public class FactoryCfg
    {
        public List<FactoryInfo> FactoryInfos { get; set; }
    }
}
