/*
 * Base class that gives each subclass instance its own JObject converter.
 */
namespace UniDataIntegrationHub.ReflexHelp
{
    public class InstanceHelp
    {
        protected JObjectConverterHelp jObjectConverterHelp = new JObjectConverterHelp();
    }
}
