/*
 * A view binding that also carries the unit of the value shown.
 */
using UniLib.DataDef;

namespace UniDataIntegrationHub.ModuleIntegration.Shared
{
    public class ModuleIntegrationViewItem : ViewItem
    {
        public string Unit { get; set; }
    }
}
