namespace UniDataIntegrationHub.Shared.Attribute
{
    /// <summary>
    /// The item name that the configuration uses for this class.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class FactoryItemAttribute : System.Attribute
    {
        public FactoryItemAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
