namespace UniDataIntegrationHub.Shared.DataIO
{
    /// <summary>
    /// One device value: Type "bool", or a 16-bit integer for any other type.
    /// </summary>
    public class DataEntry
    {
        public string Name { get; set; }
        public string DataIOName { get; set; }
        public int Address { get; set; }
        public string Type { get; set; }
    }
}
