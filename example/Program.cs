// The host's part: loads the module as the workstation would and drives it from standard input.
using System;
using System.IO;
using System.Linq;
using UniLib.DataDef;
using UniLib.Modules;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The first argument is the system config path (default containerconfig.json beside the
        /// binary) and the second, if given, is the user config passed to Init. Run then starts the
        /// module, and each line of standard input is one command until input ends.
        /// </summary>
        public static void Main(string[] args)
        {
            // hub keeps the concrete type because GetViewItems is not part of IModule; module is
            // the interface view that the host works through.
            var hub = new UniDataIntegrationHubModule();
            IModule module = hub;
            string sysCfg = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "containerconfig.json");
            // Init's result is only printed, so the program goes on to Run and the command loop
            // whether it is true or false.
            Console.WriteLine($"Init: {module.Init(sysCfg, args.Length > 1 ? args[1] : null)}");
            Console.WriteLine($"{module.GetName()} {module.GetVersion()} {module.GetState()}");
            module.GetErrorCfgs().ForEach(x => Console.WriteLine($"{x.ModuleId}/{x.ErrorId} {x.Type} {x.Desc}"));
            module.Run();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries drops the empty words that repeated spaces would make. An
                // empty line gives no words, so FirstOrDefault returns null and the line falls
                // through to the help text.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "items":
                        module.GetMtdItems().ForEach(x => Console.WriteLine($"{x.Name} {x.Location} "
                            + string.Join(" ", x.Params.Select(p => $"{p.Name}={p.Defvalue}{p.Unit}[{p.MinValue},{p.MaxValue}]"))));
                        break;
                    case "view":
                        module.GetMtdView().BindList.ForEach(x => Console.WriteLine($"{x.ctrlname} {x.element} {x.type}"));
                        hub.GetViewItems().ForEach(x => Console.WriteLine($"{x.ctrlname} {x.Unit}"));
                        break;
                    // Example: "set Inject 0.5 Temp=80" gives an MtdValue with Name Inject, Time
                    // 0.5 and Values {Temp: 80}. double.Parse throws on a malformed number, and
                    // nothing here catches it, so Main ends.
                    case "set" when words.Length >= 3:
                        var value = new MtdValue { Name = words[1], Time = double.Parse(words[2]) };
                        foreach (var pair in words.Skip(3).Select(x => x.Split('=')))
                        {
                            // A parameter named twice keeps its last value, because the indexer
                            // overwrites the earlier one.
                            value.Values[pair[0]] = double.Parse(pair[1]);
                        }
                        Console.WriteLine(module.SetMtdValue(value));
                        break;
                    // get needs exactly one key; a null result prints "null".
                    case "get" when words.Length == 2:
                        var data = module.GetData(words[1]);
                        Console.WriteLine(data is null ? "null" : $"{data.Name}={data.Value}");
                        break;
                    // run and stop switch the module between RUNState.Run and RUNState.Prepare.
                    case "run":
                        module.SetRunState(RUNState.Run);
                        break;
                    case "stop":
                        module.SetRunState(RUNState.Prepare);
                        break;
                    case "save":
                        module.SaveCfg();
                        break;
                    case "errors":
                        // Status hands back a copy taken under the handler's lock, so this listing
                        // does not clash with UpdateError calls from other threads.
                        ErrorHandler.GetInstance().Status.ForEach(x => Console.WriteLine($"{x.Cfg.ModuleId}/{x.Cfg.ErrorId}"));
                        break;
                    default:
                        Console.WriteLine("items | view | set NAME TIME [PARAM=VALUE ...] | get KEY | run | stop | save | errors");
                        break;
                }
            }
        }
    }
}
