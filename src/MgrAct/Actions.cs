using IXVEVO.Vision.HW.Devices;
using IXVEVO.Vision.Utils.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace IXVEVO.Vision.MgrAct
{
    /// <summary>
    /// Action Manager: runs an action's command line on this machine for one device.
    /// </summary>
    public class Actions
    {
        private ILogger logger = new LoggerEngine("IXVEVO.Vision.MgrAct.Actions");
        private Module moduleType;
        private IDeviceItem device;
        private string actionResult;

        public Actions(Module moduleType, IDeviceItem device)
        {
            this.moduleType = moduleType;
            this.device = device;
        }

        public LoggerEventSvc EventSender
        {
            get { return logger.EventSender; }
        }

        /// <summary>
        /// Runs the program command with each parameter as one argument and waits for it to exit.
        /// What it printed is kept as the action result. A program that can't be started throws.
        /// </summary>
        /// <returns>
        /// true when the program exited with 0
        /// </returns>
        public bool RunAction(string command, string[] parameters)
        {
            logger.Dbg3(800000, "Running " + command + " for the " + moduleType.ToString() + " " + device.DeviceInstanceID);
            ProcessStartInfo info = new ProcessStartInfo(command);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            if (parameters != null)
            {
                foreach (string parameter in parameters)
                {
                    info.ArgumentList.Add(parameter);
                }
            }

            bool isSuccess;
            using (Process process = Process.Start(info))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                actionResult = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                actionResult += error.Result;
                isSuccess = process.ExitCode == 0;
            }
            EventSender.OnResult(new LoggerEventArgs(logger.Dbg3(800000, actionResult)));

            // The action that asks the user names the waiting device instance, so the HMI can reply for it.
            if (isSuccess && parameters != null && Array.IndexOf(parameters, "SolutionWaitingUI") >= 0)
            {
                logger.Notify(700000, "SolutionWaitingUI:" + device.DeviceInstanceID);
            }
            return isSuccess;
        }

        public object ActionResult()
        {
            return actionResult;
        }
    }
}
