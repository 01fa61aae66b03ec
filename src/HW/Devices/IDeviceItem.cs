/*
 * The read-only identity of a device: its ID, instance ID and type string.
 */
namespace IXVEVO.Vision.HW.Devices
{
    /// <summary>
    /// IDeviceItem
    /// </summary>
    public interface IDeviceItem
    {
        string DeviceID { get; }
        string DeviceInstanceID { get; }
        string Type { get; }
    }
}
