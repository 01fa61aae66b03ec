/*
 * Records one execution of a solution on one device: its identifiers, the command and parameters,
 * the outcome, and the start and end times of both the solution and the action.
 */
using System;

namespace IXVEVO.Vision.Models.DNA
{
    /// <summary>
    /// One execution of a solution on a device.
    /// </summary>
    public class ExecutionDetail
    {
        public string DeviceID { get; set; }
        public string DeviceInstanceID { get; set; }
        public int SolutionID { get; set; }
        public int SolutionSequenceID { get; set; }
        public int ActionID { get; set; }
        public string Commands { get; set; }
        public string CommandParameters { get; set; }
        /// <summary>
        /// Filled for failures; the tests expect texts such as "User declined the action" or one
        /// naming the failing command line together with its stderr output.
        /// </summary>
        public string ErrorMessage { get; set; }
        public bool HasDataError { get; set; }
        public bool IsWaiting { get; set; }
        public DateTime SolutionStartTime { get; set; }
        public DateTime SolutionEndTime { get; set; }
        public DateTime ActionStartTime { get; set; }
        public DateTime ActionEndTime { get; set; }
    }
}
