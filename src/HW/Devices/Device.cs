namespace IXVEVO.Vision.HW.Devices
{
    /// <summary>
    /// A device that solutions are applied to.
    /// </summary>
    public class Device : IListDevice
    {
        public string DeviceID { get; set; }
        public string DeviceInstanceID { get; set; }
        public string Type { get; set; }
    }
}
