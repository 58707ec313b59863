/*
 * Builds test configurations from the shipped containerconfig.json in the output directory. Write
 * applies one change and saves the result, by default as sys.json in a new temp directory. Load
 * then initialises a module from that file with no user file.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UniLib.Modules;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniDataIntegrationHub.Tests
{
    /// <summary>
    /// Copies of the shipped containerconfig.json, changed for one test.
    /// </summary>
    internal static class TestConfig
    {
        public static string Write(Action<JObject> change, string path = null)
        {
            var config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "containerconfig.json")));
            change(config);
            path ??= Path.Combine(Directory.CreateTempSubdirectory().FullName, "sys.json");
            File.WriteAllText(path, config.ToString());
            return path;
        }

        public static UniDataIntegrationHubModule Load(Action<JObject> change)
        {
            var module = new UniDataIntegrationHubModule();
            Assert.True(module.Init(Write(change), null));
            return module;
        }
    }
}
