// Stand-in for the host workstation's library (UniLib.DataDef): only the members this module uses.
using System.Collections.Generic;

namespace UniLib.DataDef
{
    public class DataStruct
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public enum ErrorType
    {
        T2
    }

    public class ErrorCfg
    {
        public int ModuleId { get; set; }
        public int ErrorId { get; set; }
        public ErrorType Type { get; set; }
        public string Desc { get; set; }
    }

    public enum MtdItemLoc
    {
        Send,
        Reply
    }

    public class MtdItem
    {
        public string Name { get; set; }
        public string Context { get; set; }
        public MtdItemLoc Location { get; set; }
        public List<ParamDef> Params { get; set; } = new List<ParamDef>();

        public class ParamDef
        {
            public string Name { get; set; }
            public double Defvalue { get; set; }
            public double MaxValue { get; set; }
            public double MinValue { get; set; }
            public string Unit { get; set; }
            public string Type { get; set; }
        }
    }

    public class MtdValue
    {
        public string Name { get; set; }
        public double Time { get; set; }
        public Dictionary<string, double> Values { get; set; } = new Dictionary<string, double>();
    }

    public enum ModuleState
    {
        Run,
        LOST
    }

    public enum RUNState
    {
        Prepare,
        Run
    }

    public class ViewState
    {
        public List<ViewItem> BindList { get; set; } = new List<ViewItem>();
    }

    public class ViewItem
    {
        public string name { get; set; }
        public string subname { get; set; }
        public string ctrlname { get; set; }
        public string element { get; set; }
        public string type { get; set; }
    }

    public class SignalCfg
    {
    }

    public interface ISignalSource
    {
        event SignalDataFunc SignalReceived;
        List<double> Datas { get; }
    }

    public delegate void SignalDataFunc(ISignalSource source);
}
