namespace IXVEVO.Vision.Models.DNA
{
    /// <summary>
    /// The HMI's reply to a confirmation: the waiting device instance and the chosen action.
    /// </summary>
    public class JsonRequest
    {
        public string InstanceID { get; set; }
        public string Action { get; set; }
    }
}
