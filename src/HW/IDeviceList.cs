/*
 * A device collection that can be enumerated, counted, added to and searched by the pair of device
 * ID and instance ID.
 */
using System.Collections.Generic;

namespace IXVEVO.Vision.HW
{
    /// <summary>
    /// IDeviceList
    /// </summary>
    public interface IDeviceList : IEnumerable<IListDevice>
    {
        int Count { get; }
        void Add(IListDevice device);
        IListDevice GetFirstByDeviceIDAndDeviceInstanceID(string deviceID, string deviceInstanceID);
    }
}
