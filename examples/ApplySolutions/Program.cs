/*
 * Runs the solutions from a json file against devices given on the command line, and answers each
 * confirmation from the console. Each Notify message that starts with "SolutionWaitingUI:" leaves
 * its device instance in waitingInstance. After ApplySolutions returns, the loop reads one reply
 * line for the waiting instance and passes it to ContinueApplySolutions, repeating until a call
 * raises no new waiting notice. The last returned result is then printed, with each successful and
 * failed execution.
 */
using IXVEVO.Vision.HW;
using IXVEVO.Vision.HW.Devices;
using IXVEVO.Vision.MgrSol;
using IXVEVO.Vision.Models.DNA;
using System;
using System.IO;

namespace ApplySolutions
{
    /// <summary>
    /// Plays the HMI: applies the solutions of a json file to the devices given as
    /// DeviceID:DeviceInstanceID:Type and answers each confirmation from standard input.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: ApplySolutions <solutions.json> <DeviceID:DeviceInstanceID:Type>...");
                return 1;
            }

            DeviceList devices = new DeviceList();
            for (int i = 1; i < args.Length; i++)
            {
                // An argument such as cam:c1:Camera splits into DeviceID "cam", DeviceInstanceID
                // "c1" and Type "Camera".
                string[] parts = args[i].Split(':');
                devices.Add(new Device { DeviceID = parts[0], DeviceInstanceID = parts[1], Type = parts[2] });
            }

            string waitingInstance = null;
            SolutionManager manager = new SolutionManager();
            manager.EventSender.Notify += (s, e) =>
            {
                Console.WriteLine("Notify: " + e.LogItem.LogMessage);
                if (e.LogItem.LogMessage.StartsWith("SolutionWaitingUI:"))
                {
                    // Keeps the instance after the prefix, so "SolutionWaitingUI:c1" gives "c1".
                    waitingInstance = e.LogItem.LogMessage.Substring("SolutionWaitingUI:".Length);
                }
            };
            manager.EventSender.Error += (s, e) => Console.WriteLine("Error: " + e.LogItem.LogMessage);
            // TrimEnd drops the trailing newline of the process output.
            manager.EventSender.Result += (s, e) => Console.WriteLine("Result: " + e.LogItem.LogMessage.TrimEnd());

            ExecutionResult result = manager.ApplySolutions(devices, File.ReadAllText(args[0]));
            while (waitingInstance != null)
            {
                Console.WriteLine("Reply for " + waitingInstance + " (Response:OK or Response:No):");
                JsonRequest reply = new JsonRequest { InstanceID = waitingInstance, Action = Console.ReadLine() };
                // Cleared before continuing, so the loop ends unless that call raises a new
                // waiting notice.
                waitingInstance = null;
                result = manager.ContinueApplySolutions(reply);
            }

            Console.WriteLine("IsSuccess: " + result.IsSuccess);
            Console.WriteLine("ErrorMessage: " + result.ErrorMessage);
            // A run rejected by the validation records no executions.
            if (result.SuccessExecutions == null)
            {
                return 1;
            }
            foreach (ExecutionDetail detail in result.SuccessExecutions)
            {
                Console.WriteLine("Success: " + detail.DeviceInstanceID + ", solution " + detail.SolutionID + ", action " + detail.ActionID + ", " + detail.Commands);
            }
            foreach (ExecutionDetail detail in result.FailedExecutions)
            {
                Console.WriteLine("Failure: " + detail.DeviceInstanceID + ", solution " + detail.SolutionID + ", action " + detail.ActionID + ", " + detail.Commands + ": " + detail.ErrorMessage);
            }
            // A run that executed returns 0 even when IsSuccess is false.
            return 0;
        }
    }
}
