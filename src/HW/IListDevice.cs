using IXVEVO.Vision.HW.Devices;

namespace IXVEVO.Vision.HW
{
    /// <summary>
    /// IListDevice
    /// </summary>
    public interface IListDevice : IDeviceItem
    {
    }
}
