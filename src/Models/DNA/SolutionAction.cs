namespace IXVEVO.Vision.Models.DNA
{
    /// <summary>
    /// A ranked solution and its actions, as the solution json data holds it.
    /// </summary>
    public class SolutionAction
    {
        public int SolutionID { get; set; }
        public string SolutionName { get; set; }
        public int Rank { get; set; }
        public ActionList[] actions { get; set; }
    }
}
