// Stand-in for the host workstation's library (UniLib.Modules): only the members this module and the example use.
using System.Collections.Generic;
using System.Linq;
using UniLib.DataDef;

namespace UniLib.Modules
{
    public interface IModule
    {
        bool Init(string sysCfg, string usrCfg);
        string GetName();
        string GetVersion();
        ModuleState GetState();
        List<ErrorCfg> GetErrorCfgs();
        void Run();
        List<MtdItem> GetMtdItems();
        ViewState GetMtdView();
        bool SetMtdValue(MtdValue value);
        DataStruct GetData(string key);
        void SetRunState(RUNState state);
        void SaveCfg();
    }

    public interface ISignalSources
    {
    }

    public interface ISysCtrl
    {
    }

    public static class ModuleDef
    {
        public delegate void DataChangedFunc(IModule module, DataStruct data);

        public delegate void ModuleStateFunc(IModule module, ModuleState state);
    }

    public class ErrorStatus
    {
        public ErrorCfg Cfg { get; set; }
    }

    /// <summary>
    /// The host's list of active errors; Status returns a copy, so it can be read while another
    /// thread updates it.
    /// </summary>
    public class ErrorHandler
    {
        private static readonly ErrorHandler instance = new ErrorHandler();
        private readonly List<ErrorStatus> status = new List<ErrorStatus>();

        public static ErrorHandler GetInstance() => instance;

        public List<ErrorStatus> Status
        {
            get
            {
                lock (status)
                {
                    return status.ToList();
                }
            }
        }

        public void UpdateError(int moduleId, int errorId, bool active)
        {
            lock (status)
            {
                status.RemoveAll(x => x.Cfg.ModuleId == moduleId && x.Cfg.ErrorId == errorId);
                if (active)
                {
                    status.Add(new ErrorStatus { Cfg = new ErrorCfg { ModuleId = moduleId, ErrorId = errorId } });
                }
            }
        }
    }
}
