namespace UniDataIntegrationHub.AbstractFactory
{
    public static class FactoryProducer
    {
        /// <summary>
        /// The factory of that name, or null when no factory of that name makes T.
        /// </summary>
        public static IUniFactory<T> GetFactory<T>(string factoryName)
        {
            object factory = factoryName switch
            {
                "ConnectionFactory" => new ConnectionFactory(),
                "ProtocolFactory" => new ProtocolFactory(),
                "DataIOFactory" => new DataIOFactory(),
                _ => null
            };

            return factory as IUniFactory<T>;
        }
    }
}
