namespace IXVEVO.Vision.Models.DNA
{
    /// <summary>
    /// One command parameter: its name and an optional value.
    /// </summary>
    public class ActionParameter
    {
        public string Name { get; set; }
        public string DataValue { get; set; }
    }
}
