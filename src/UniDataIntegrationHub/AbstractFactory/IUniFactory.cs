/*
 * Makes a T from a FactoryItem name; UniFactory's version returns null when no class matches.
 */
namespace UniDataIntegrationHub.AbstractFactory
{
    public interface IUniFactory<T>
    {
        T GetsObject(string factoryItemName);
    }
}
