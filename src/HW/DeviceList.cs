/*
 * A device list usable as IDeviceList, adding a lookup by device ID and instance ID.
 */
using System.Collections.Generic;

namespace IXVEVO.Vision.HW
{
    /// <summary>
    /// A list of devices.
    /// </summary>
    public class DeviceList : List<IListDevice>, IDeviceList
    {
        public IListDevice GetFirstByDeviceIDAndDeviceInstanceID(string deviceID, string deviceInstanceID)
        {
            // Both IDs must match exactly; the first match in list order wins, and the result is
            // null if none matches.
            return Find(d => d.DeviceID == deviceID && d.DeviceInstanceID == deviceInstanceID);
        }
    }
}
