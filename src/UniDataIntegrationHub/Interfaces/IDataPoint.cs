/*
 * A named device value; in DataPoint, setting Value writes to the device.
 */
namespace UniDataIntegrationHub.Interfaces
{
    public interface IDataPoint
    {
        string Name { get; }

        object Value { get; set; }
    }
}
