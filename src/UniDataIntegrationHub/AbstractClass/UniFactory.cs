using System;
using System.Linq;
using System.Reflection;
using UniDataIntegrationHub.AbstractFactory;
using UniDataIntegrationHub.Shared.Attribute;

namespace UniDataIntegrationHub.AbstractClass
{
    /// <summary>
    /// Makes a new instance of the class of this assembly that implements T and carries
    /// [FactoryItem] with the given name; null when there is none.
    /// </summary>
    public abstract class UniFactory<T> : IUniFactory<T> where T : class
    {
        public T GetsObject(string factoryItemName)
        {
            var type = typeof(T).Assembly.GetTypes().FirstOrDefault(x => typeof(T).IsAssignableFrom(x) && x.GetCustomAttribute<FactoryItemAttribute>()?.Name == factoryItemName);

            return type is null ? null : (T)Activator.CreateInstance(type);
        }
    }
}
