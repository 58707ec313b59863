namespace UniDataIntegrationHub.Shared.DataAggregator
{
    /// <summary>
    /// One data point of a module data entry; Name is the data point it stands for.
    /// </summary>
    public class ModuleDataPointEntry
    {
        public string Name { get; set; }
        public double Defvalue { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        public string Unit { get; set; }
        public string Type { get; set; }
        public bool IsExplicitParameter { get; set; }
    }
}
