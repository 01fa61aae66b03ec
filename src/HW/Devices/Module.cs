namespace IXVEVO.Vision.HW.Devices
{
    /// <summary>
    /// Device types. A device's Type string is parsed into it; Undefined is what a failed parse leaves.
    /// </summary>
    public enum Module
    {
        Undefined = 0,
        Camera,
        Printer,
        Scanner
    }
}
