/*
 * Turns a JObject into T with Newtonsoft's ToObject; a null JObject gives default(T).
 */
using Newtonsoft.Json.Linq;

namespace UniDataIntegrationHub.ReflexHelp
{
    public class JObjectConverterHelp
    {
        public T Convert<T>(JObject jObject)
        {
            return jObject is null ? default : jObject.ToObject<T>();
        }
    }
}
