/*
 * Holds the settings for one chromatogram signal channel: module and signal names, sample spacing,
 * refresh period, a SignalCfg and a channel number; the constructor fills in placeholder names and
 * timing defaults.
 */
using UniLib.DataDef;

namespace UniDataIntegrationHub.ModuleIntegration
{
    public class ChromaSignalConfig
    {
        public bool Visible { get; set; }

        public ChromaSignalConfig()
        {
            RefreshInterval = 1.0;
            ModuleName = "模块名称";
            SignalName = "信号名称";
            IntervalTime = 50;
            SignalCfg = new SignalCfg();
        }

        public string ModuleName { get; set; }
        
        public string SignalName { get; set; }

        public long IntervalTime { get; set; }
        
        public double RefreshInterval { get; set; }

        public SignalCfg SignalCfg { get; set; }

        public int ChannelID { get; set; }
    }
}
