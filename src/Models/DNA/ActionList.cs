namespace IXVEVO.Vision.Models.DNA
{
    /// <summary>
    /// One action of a solution. CommandParameters is a json list of ActionParameter.
    /// </summary>
    public class ActionList
    {
        public int ActionID { get; set; }
        public string ActionName { get; set; }
        public string CommandName { get; set; }
        public string CommandParameters { get; set; }
        public int SolutionSequenceID { get; set; }
    }
}
