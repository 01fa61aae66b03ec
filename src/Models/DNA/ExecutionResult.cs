using System.Collections.Generic;

namespace IXVEVO.Vision.Models.DNA
{
    /// <summary>
    /// The result of applying solutions: the outcome and each recorded execution.
    /// </summary>
    public class ExecutionResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public IList<ExecutionDetail> SuccessExecutions { get; set; }
        public IList<ExecutionDetail> FailedExecutions { get; set; }
    }
}
