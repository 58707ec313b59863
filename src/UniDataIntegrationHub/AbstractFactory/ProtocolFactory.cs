/*
 * Builds the IProtocol classes of this assembly, such as "ModbusTcp", by FactoryItem name.
 */
using UniDataIntegrationHub.AbstractClass;
using UniDataIntegrationHub.Interfaces;

namespace UniDataIntegrationHub.AbstractFactory
{
    public class ProtocolFactory : UniFactory<IProtocol>
    {
    }
}
