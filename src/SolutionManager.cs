/*
 * Runs ranked solutions, each a list of command actions, against every device in a list and
 * records one execution detail per solution and device as a success or a failure. An action can
 * pause the run for a UI reply; a later response resumes or ends the run. ApplySolutions checks
 * the input with ProcessValidateData, then passes each device to RunSolutionActionsForDevice. Once
 * a pause starts, the devices, solutions and actions not yet reached are queued in static fields,
 * and waitDetail keeps the paused execution. ContinueApplySolutions checks the reply and calls
 * ContinueSolutionActions, which finishes the paused device and then runs the queued devices.
 * ProcessExecutionResult builds the final result only when no pause is pending, and events from
 * the logger and from each Actions object are relayed through eventSender.
 */
using IXVEVO.Vision.HW;
using IXVEVO.Vision.HW.Devices;
using IXVEVO.Vision.MgrAct;
using IXVEVO.Vision.Models.DNA;
using IXVEVO.Vision.Utils.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Vision.MgrSol
{
    /// <summary>
    /// SolutionManager  
    /// </summary>
    public class SolutionManager
    {
        #region Members

        /// <summary>
        /// Relay that republishes the events of the shared logger and of each Actions object; the
        /// EventSender setter can replace it, and later forwarded events then go to the new relay.
        /// </summary>
        LoggerEventSvc eventSender;

        /// <summary>
        /// Module specific variable
        /// </summary>
        private static ILogger logger = new LoggerEngine("IXVEVO.Vision.MgrSol.SolutionManager");

        /// <summary>
        /// Set when an action's parameters contain "SolutionWaitingUI". While it is true, every
        /// loop queues its remaining devices, solutions or actions instead of running them. Being
        /// static, it and the fields below are shared by all SolutionManager instances.
        /// </summary>
        private static bool isWaiting = false;
        /// <summary>
        /// Solutions from the last validated JSON, sorted by Rank descending; each device,
        /// including queued ones, runs against this whole list.
        /// </summary>
        private static IList<SolutionAction> allSolutions = null;
        /// <summary>
        /// Work still to run for the paused device: any partial copy of the paused solution comes
        /// first, then the untouched solutions that follow it.
        /// </summary>
        private static IList<SolutionAction> leftSolutions = null;
        /// <summary>
        /// Device list from the last validation; a resume looks up the paused device here by device
        /// ID and instance ID.
        /// </summary>
        private static IDeviceList allDevices = null;
        /// <summary>
        /// Devices that were not reached when the pause started, in their original order.
        /// </summary>
        private static IDeviceList leftDevices = null;
        /// <summary>
        /// Result of the current run; ProcessExecutionResult fills its lists and flags when the run
        /// ends.
        /// </summary>
        private static ExecutionResult result = null;
        /// <summary>
        /// Execution detail of the action that started the pause; it is kept out of both lists
        /// until a response decides its fate.
        /// </summary>
        private static ExecutionDetail waitDetail = null;
        /// <summary>
        /// Buffer for the actions of the paused solution that follow the pausing action.
        /// </summary>
        private static ActionList[] leftActions = null;

        /// <summary>
        /// Successes gathered over every run on this instance; null until the first run that ends
        /// with at least one success.
        /// </summary>
        private IList<ExecutionDetail> _allSuccessList;
        /// <summary>
        /// Failures gathered over every run on this instance, holding only entries whose SolutionID
        /// is greater than zero.
        /// </summary>
        private IList<ExecutionDetail> _allFailedList;

        /// <summary>
        /// Per-run lists. ApplySolutions recreates them, and the resume path adds to them, so they
        /// must exist before ContinueApplySolutions is called.
        /// </summary>
        private IList<ExecutionDetail> SuccessExecutions;
        private IList<ExecutionDetail> FailedExecutions;
        /// <summary>
        /// Last error item logged by this class; its LogMessage becomes the result's error text on
        /// a validation failure and as the default in ProcessExecutionResult.
        /// </summary>
        public static LogItem ResultItem { get; private set; }
        #endregion

        #region Constructors
        public SolutionManager()
        {
            MakeNew();
        }

        /// <summary>
        /// Shared constructor code.
        /// </summary>
        private void MakeNew()
        {
            // The logger is static, so each new instance adds its own handlers to the same logger
            // events.
            logger.EventSender.Result += OnResult;
            logger.EventSender.Notify += OnNotify;
            logger.EventSender.Error += OnError;
            logger.EventSender.Warning += OnWarning;
            logger.EventSender.PercentageUpdate += OnPercentageUpdate;
            eventSender = new LoggerEventSvc();
        }

        // Handle Events from the logger object and pass them
        // along to actions handlers.
        //
        // This makes things transparent for the HMI.
        private void OnResult(object sender, LoggerEventArgs e)
        {
            eventSender.OnResult(e);
        }

        private void OnNotify(object sender, LoggerEventArgs e)
        {
            eventSender.OnNotify(e);
        }

        private void OnError(object sender, LoggerEventArgs e)
        {
            eventSender.OnError(e);
        }

        private void OnWarning(object sender, LoggerEventArgs e)
        {
            eventSender.OnWarning(e);
        }

        private void OnPercentageUpdate(object sender, LoggerEventArgs e)
        {
            eventSender.OnPercentageUpdate(e);
        }

        /// <summary>
        /// Replacing the relay redirects all later forwarded events, including those from Actions
        /// objects created afterwards.
        /// </summary>
        public LoggerEventSvc EventSender
        {
            get { return this.eventSender; }
            set { eventSender = value; }
        }

        /// <summary>
        /// Both lists come from ProcessExecutionResult and stay null until a run produces entries
        /// of that kind.
        /// </summary>
        public IList<ExecutionDetail> AllSuccessList { get { return _allSuccessList; } }
        public IList<ExecutionDetail> AllFailedList { get { return _allFailedList; } }
        #endregion Constructors

        #region Exposed Methods
        /// <summary>
        /// ApplySolutions 
        /// </summary>
        /// <param name="deviceList">
        /// deviceList
        /// </param>
        /// <param name="solutionJsonData">
        /// solutionJsonData
        /// </param>
        /// <returns>
        /// execution result
        /// </returns>
        public ExecutionResult ApplySolutions(IDeviceList deviceList, object solutionJsonData)
        {
            logger.Dbg3(800000, "Entering ApplySolutions()");
            // Clears the pause state of any earlier run, so a new call drops devices, solutions
            // and actions that were still queued.
            isWaiting = false;
            leftDevices = null;
            leftSolutions = null;
            leftActions = null;
            // Each run gets a result of its own; ContinueApplySolutions completes the waiting
            // run's result.
            result = new ExecutionResult();

            // Each failing path of ProcessValidateData logs an error into ResultItem, so its
            // message always explains a false return here.
            if (!ProcessValidateData(deviceList, solutionJsonData))
            {
                result.IsSuccess = false;
                result.ErrorMessage = ResultItem.LogMessage;
                return result;
            }

            // Fresh per-run lists; the lists accumulated over all runs are kept separately.
            SuccessExecutions = new List<ExecutionDetail>();
            FailedExecutions = new List<ExecutionDetail>();

            // Highest Rank runs first. For example, ranks 1, 5 and 3 run in the order 5, 3, 1 for
            // every device.
            allSolutions = allSolutions.OrderByDescending(y => y.Rank).ToList();
            // Once a device's run pauses, each later device is cast to IListDevice and queued.
            // With devices A, B and C and a pause during A, both B and C wait in leftDevices.
            foreach (IDeviceItem deviceItem in allDevices)
            {
                if (isWaiting)
                {
                    if (leftDevices == null)
                    {
                        leftDevices = new DeviceList();
                    }

                    leftDevices.Add((IListDevice)deviceItem);
                    continue;
                }

                RunSolutionActionsForDevice(deviceItem, allSolutions);
            }

            // While paused, the returned result has no execution lists yet; the caller must finish
            // the run through ContinueApplySolutions.
            if (!isWaiting)
            {
                ProcessExecutionResult();
            }
            return result;
        }

        public ExecutionResult ContinueApplySolutions(JsonRequest inResponse)
        {
            string msg = "";
            bool hasWaitingExecution = true;
            logger.Dbg3(800000, "Entering ContinueApplySolutions()");

            // Guards a call made before any ApplySolutions, so an ExecutionResult can still be
            // returned.
            if (result == null)
            {
                result = new ExecutionResult();
            }
            // Three cases are handled here: with no pause the current result is returned
            // unchanged; with a pause but no waitDetail an error is set; only the remaining case
            // goes on.
            if (!isWaiting)
            {
                hasWaitingExecution = false;
            }
            else if (waitDetail == null)
            {
                // invalid situation
                hasWaitingExecution = false;
                msg = "Can't find waiting solution execution";
                result.ErrorMessage = msg;
                result.IsSuccess = false;
            }
            else
            {
                hasWaitingExecution = true;
            }

            // The pause is cleared before the response is checked, so even an invalid response
            // ends the wait.
            isWaiting = false;
            if (!hasWaitingExecution)
            {
                return result;
            }

            // InstanceID and Action must both be non-blank. Otherwise the paused execution is
            // recorded as failed and the run is finalized, and the queued devices and solutions
            // are not run by this call.
            if (inResponse == null || inResponse.InstanceID == null || inResponse.InstanceID.Trim().Length == 0 || inResponse.Action == null || inResponse.Action.Trim().Length == 0)
            {
                msg = inResponse == null ? "UI Response is empty" : "UI Response is invalid";
                ResultItem = logger.Error(900000, msg);
                waitDetail.ErrorMessage = msg;
                waitDetail.IsWaiting = false;
                waitDetail.SolutionEndTime = waitDetail.ActionEndTime = DateTime.Now;
                FailedExecutions.Add(waitDetail);
                waitDetail = null;
                ProcessExecutionResult();
                return result;
            }

            return ContinueSolutionActions(inResponse.InstanceID, inResponse.Action);
        }
        #endregion Exposed Methods

        #region Private Methods

        /// <summary>
        /// ProcessValidateData() 
        /// </summary>
        /// <param name="deviceList">
        /// deviceList 
        /// </param>
        /// <param name="solutionJsonData">
        /// solutionJsonData 
        /// </param>
        /// <returns>
        /// true if success, false if not 
        /// </returns>
        private bool ProcessValidateData(IDeviceList deviceList, object solutionJsonData)
        {
            logger.Dbg3(800000, "Entering ProcessValidateData()");

            bool isSuccess = true;
            bool hasAction = false;
            string message = "";
            Module moduleType = Module.Undefined;
            // The list is stored before any check, so allDevices holds even a null or empty list.
            allDevices = deviceList;
            // Both emptiness checks run, so when both fail ResultItem ends with the second error,
            // "Empty solution json data".
            if (deviceList == null || deviceList.Count == 0)
            {
                isSuccess = false;
                ResultItem = logger.Error(900000, "Empty device list");
            }

            if (solutionJsonData == null || solutionJsonData.ToString().Trim().Length == 0)
            {
                isSuccess = false;
                ResultItem = logger.Error(900000, "Empty solution json data");
            }

            if (isSuccess)
            {
                // From here on, success must be earned: only the per-solution loop below can set
                // the flag back to true.
                isSuccess = false;
                try
                {
                    // The argument is cast to string inside the try, so a non-string object raises
                    // InvalidCastException and is handled like a parse error.
                    allSolutions = JsonConvert.DeserializeObject<IList<SolutionAction>>((string)solutionJsonData);
                }
                catch (Exception e)
                {
                    allSolutions = null;
                    ResultItem = logger.Error(900000, "Can't get valid solution json data due to " + e.Message);
                }

                // At least one non-null solution with a positive SolutionID must exist before each
                // solution is checked in detail.
                if (allSolutions == null || allSolutions.Count == 0 || allSolutions.FirstOrDefault(x => x != null && x.SolutionID > 0) == null)
                {
                    message = message.Length > 0 ? message : "invalid solution json data";
                    ResultItem = logger.Error(900000, message);
                }
                else
                {
                    // The null-conditional Rank lets null entries survive the sort; the loop below
                    // then rejects them.
                    allSolutions = allSolutions.OrderByDescending(y => y?.Rank).ToList();
                    // Every solution must be non-null, have a positive ID and non-empty actions,
                    // and hold at least one action with a positive ActionID and a non-blank
                    // CommandName. For example, with S1 valid and S2 holding only blank commands,
                    // checking stops at S2 with "Can't find actions for the solution S2".
                    foreach (SolutionAction sol in allSolutions)
                    {
                        if (sol is null || sol.SolutionID <= 0 || sol.actions is null || sol.actions.Length == 0)
                        {
                            message = "Can't find valid solution json data in some solutions";
                            ResultItem = logger.Error(900000, message);
                            isSuccess = false;
                            break;
                        }
                        else
                        {
                            hasAction = false;
                            for (int i = 0; i < sol.actions.Length; i++)
                            {
                                if (sol.actions[i] != null && sol.actions[i].ActionID > 0 && sol.actions[i].CommandName != null && sol.actions[i].CommandName.Trim().Length > 0)
                                {
                                    hasAction = true;
                                    break;
                                }
                            }
                            // Every false case breaks out of the loop, so the flag ends true only
                            // when all solutions pass.
                            isSuccess = hasAction;
                        }

                        if (hasAction == false)
                        {
                            message = "Can't find actions for the solution " + sol.SolutionName;
                            ResultItem = logger.Error(900000, message);
                            break;
                        }
                    }
                }
            }

            if (isSuccess)
            {
                // Every device needs a non-blank DeviceID, DeviceInstanceID and Type, and its Type
                // must parse to a Module other than Undefined; the first bad device stops the
                // check.
                foreach (IDeviceItem item in deviceList)
                {
                    if (item == null || item.DeviceID == null || item.DeviceID.Trim().Length == 0 || item.DeviceInstanceID == null || item.DeviceInstanceID.Trim().Length == 0 || item.Type == null || item.Type.Trim().Length == 0)
                    {
                        // The message names the first missing field. For example, DeviceID "D1"
                        // with a blank instance ID gives "Empty instance ID for the device D1".
                        message = item == null ? "Empty item" : item.DeviceID == null || item.DeviceID.Trim().Length == 0 ? "Empty Device ID" : (item.DeviceInstanceID == null || item.DeviceInstanceID.Trim().Length == 0 ? "Empty instance ID for the device " : "Empty Device Type") + item.DeviceID.Trim();
                        ResultItem = logger.Error(900000, message);
                        isSuccess = false;
                        break;
                    }
                    else
                    {
                        Enum.TryParse<Module>(item.Type, out moduleType);
                    }
                    if (moduleType == Module.Undefined)
                    {
                        message = "Can't apply solutions for the device instance " + item.DeviceInstanceID + " due to invalid the device type " + item.Type;
                        ResultItem = logger.Error(900000, message);
                        isSuccess = false;
                        break;
                    }
                }
            }

            return isSuccess;
        }

        private bool ProcessExecutionResult()
        {
            bool returnValue = false;
            // This run's successes are appended to the list kept over all runs on this instance.
            if (SuccessExecutions != null && SuccessExecutions.Count > 0)
            {
                if (_allSuccessList == null)
                {
                    _allSuccessList = new List<ExecutionDetail>(SuccessExecutions);
                }
                else
                {
                    ((List<ExecutionDetail>)_allSuccessList).AddRange(SuccessExecutions);
                }
            }
            if (FailedExecutions != null && FailedExecutions.Count > 0)
            {
                if (_allFailedList == null)
                {
                    // Only failures with a positive SolutionID are accumulated; additions after
                    // the first run also leave out entries marked HasDataError.
                    _allFailedList = ((List<ExecutionDetail>)FailedExecutions).FindAll(y => y.SolutionID > 0);
                }
                else
                {
                    ((List<ExecutionDetail>)_allFailedList).AddRange(((List<ExecutionDetail>)FailedExecutions).FindAll(y => y.SolutionID > 0 && !y.HasDataError));
                }
            }
            if (result == null)
            {
                result = new ExecutionResult();
            }
            result.SuccessExecutions = SuccessExecutions;
            result.FailedExecutions = FailedExecutions;
            // The default error text is the last logged error; the branches below may replace it.
            result.ErrorMessage = ResultItem == null ? "" : ResultItem.LogMessage;
            // Example outcomes: two successes and one failure that has HasDataError give IsSuccess
            // true; two successes and one failure with SolutionID 4 and no data error give false;
            // failures only give false.
            if (SuccessExecutions.Count == 0 && FailedExecutions.Count == 0)
            {
                result.IsSuccess = false;
                result.ErrorMessage = "No valid device or solution data";
                ResultItem = logger.Error(900000, result.ErrorMessage);
            }
            else if (SuccessExecutions.Count > 0)
            {
                result.ErrorMessage = "";
                result.IsSuccess = FailedExecutions.Count == 0 || FailedExecutions.FirstOrDefault(y => y.SolutionID > 0 && !y.HasDataError) == null;
                returnValue = result.IsSuccess;
            }
            else if (FailedExecutions.Count > 0)
            {
                returnValue = false;
            }
            // Only the branch with at least one success can make the final flag true.
            result.IsSuccess = returnValue;
            return returnValue;
        }

        internal string GetButtonSelectedFromResponse(string response)
        {
            logger.Dbg3(800000 + RtnCSolMgr.Code, "Entering GetButtonSelectedFromResponse()");

            // A reply without the "response:" marker, checked case-insensitively, is returned
            // whole; callers pass non-empty text.
            string returnValue = response;
            if (response.ToLower().Contains("response:"))
            {
                string[] resData;
                // The text between the first and second colon is taken. For example, "Response:OK"
                // gives "OK" and "Response:Yes:1" gives "Yes".
                resData = response.Split(new Char[] { ':' });
                if (resData.Length > 1)
                {
                    returnValue = resData[1];
                }
            }
            return returnValue;
        }

        private ExecutionResult ContinueSolutionActions(string instanceID, string responseData)
        {
            logger.Dbg3(800000, "Entering ContinueSolutionActions()");
            bool needContinue = false;
            IDeviceList devices = leftDevices;
            string msg = "";
            string responseOption = "";

            isWaiting = false;
            // An empty reply leaves needContinue false with an empty message, so it is handled
            // like a decline.
            if (responseData != null && responseData.Length > 0)
            {
                responseOption = GetButtonSelectedFromResponse(responseData);
                // After trimming and lower-casing, "cancel", "disagree" and "no" decline, and any
                // other text continues. For example, "Response: No" gives " No", which becomes
                // "no" and declines.
                if (responseOption.Trim().ToLower() != "cancel" && responseOption.Trim().ToLower() != "disagree" && responseOption.Trim().ToLower() != "no")
                {
                    needContinue = true;
                }
                else
                {
                    msg = "User declined the action";
                }
            }

            // The resume applies only if the stored execution is still waiting and belongs to the
            // replying instance; otherwise the else branch closes it as a success.
            if (waitDetail.IsWaiting && waitDetail.DeviceInstanceID == instanceID)
            {
                // Decline path: the paused execution moves from the success list to the failed
                // list once, and the rest of that device's solutions are dropped. Queued devices
                // still run below.
                if (!needContinue)
                {
                    ResultItem = logger.Error(900000, msg);
                    if (SuccessExecutions.FirstOrDefault(y => y.SolutionID == waitDetail.SolutionID && y.DeviceInstanceID == instanceID) != null)
                    {
                        SuccessExecutions.Remove(waitDetail);
                    }
                    waitDetail.ErrorMessage = msg;
                    waitDetail.ActionEndTime = DateTime.Now;
                    waitDetail.SolutionEndTime = DateTime.Now;
                    waitDetail.IsWaiting = false;
                    if (FailedExecutions.FirstOrDefault(y => y.SolutionID == waitDetail.SolutionID && y.DeviceInstanceID == instanceID) == null)
                    {
                        FailedExecutions.Add(waitDetail);
                    }

                    msg = "";
                    waitDetail = null;
                    leftSolutions = null;
                    logger.Notify(700000 + RtnCSolMgr.Code, "SolutionComplete");
                }
                else
                {
                    // The paused device is found again in the validated list by both its device ID
                    // and its instance ID.
                    IListDevice device = allDevices.GetFirstByDeviceIDAndDeviceInstanceID(waitDetail.DeviceID, waitDetail.DeviceInstanceID);
                    if (device != null)
                    {
                        // An execution is added at most once for each pair of SolutionID and
                        // instance ID.
                        if (SuccessExecutions.FirstOrDefault(y => y.SolutionID == waitDetail.SolutionID && y.DeviceInstanceID == device.DeviceInstanceID) == null)
                        {
                            SuccessExecutions.Add(waitDetail);
                        }
                        waitDetail = null;
                        // leftSolutions is detached before the run so a new pause inside it can
                        // build a fresh queue.
                        IList<SolutionAction> solutions = leftSolutions;
                        leftSolutions = null;
                        if (solutions != null && solutions.Count > 0)
                        {
                            // The first solution in this queue may be a partial copy, so work
                            // resumes right after the pausing action.
                            RunSolutionActionsForDevice(device, solutions);
                        }
                        else
                        {
                            logger.Notify(700000 + RtnCSolMgr.Code, "SolutionComplete");
                        }
                    }
                    else
                    {
                        // If the device can no longer be found, its remaining solutions are
                        // dropped and only the queued devices go on.
                        waitDetail = null;
                        leftSolutions = null;
                    }
                }
            }
            else
            {
                // On a mismatch, the paused execution is closed as a success and none of its
                // remaining solutions run here.
                waitDetail.ActionEndTime = DateTime.Now;
                waitDetail.SolutionEndTime = DateTime.Now;
                waitDetail.IsWaiting = false;
                if (SuccessExecutions.FirstOrDefault(y => y.SolutionID == waitDetail.SolutionID && y.DeviceInstanceID == instanceID) == null)
                {
                    SuccessExecutions.Add(waitDetail);
                }
                waitDetail = null;
            }

            // Queued devices run against the full ranked solution list.
            allSolutions = allSolutions.OrderByDescending(y => y.Rank).ToList();
            // The queue is detached before the loop so a new pause can build a fresh queue. If the
            // resumed device already paused again above, every queued device goes straight back
            // into leftDevices.
            devices = leftDevices;
            leftDevices = null;
            if (devices != null && devices.Count > 0)
            {

                foreach (IDeviceItem deviceItem in devices)
                {
                    if (isWaiting)
                    {
                        if (leftDevices == null)
                        {
                            leftDevices = new DeviceList();
                        }

                        leftDevices.Add((IListDevice)deviceItem);
                        continue;
                    }

                    RunSolutionActionsForDevice(deviceItem, allSolutions);
                }
            }
            // The run is finalized only when no new pause began; otherwise the caller must answer
            // again.
            if (!isWaiting)
            {
                ProcessExecutionResult();
            }
            return result;
        }

        private void RunSolutionActionsForDevice(IDeviceItem item, IList<SolutionAction> solutions)
        {
            logger.Dbg3(800000, "Entering RunSolutionActionsForDevice()");
            bool isSuccess = false;
            int solutionID = 0;
            DateTime actionStart, actionEnd, solutionStart, solutionEnd;
            int leftActionIndex = 0;
            ExecutionDetail execution = null;
            Actions act = null;
            ActionList[] actions = null;
            IList<object> parameterList = null;
            string[] parameters = null;
            List<ActionParameter> actionParaList = null;
            string commandParameters = "";
            string message = "";
            string command = "";
            Module moduleType = Module.Undefined;
            // A device that fails these checks is logged but adds no execution entry to either
            // list.
            if (item == null || item.DeviceID == null || item.DeviceID.Trim().Length == 0 || item.DeviceInstanceID == null || item.DeviceInstanceID.Trim().Length == 0 || item.Type == null || item.Type.Trim().Length == 0)
            {
                message = item == null ? "Empty item" : item.DeviceID == null || item.DeviceID.Trim().Length == 0 ? "Empty Device ID" : (item.DeviceInstanceID == null || item.DeviceInstanceID.Trim().Length == 0 ? "Empty instance ID for the device " : "Empty Device Type") + item.DeviceID.Trim();
                ResultItem = logger.Error(900000, message);
            }
            else if (solutions == null || solutions.Count == 0)
            {
                message = "There is no solution and action";
                // A missing solution list is logged with its own code and nothing runs.
                ResultItem = logger.Error(600000, message);
            }
            else
            {
                try
                {
                    Enum.TryParse<Module>(item.Type, out moduleType);
                    isSuccess = true;
                }
                catch (Exception e)
                {
                    message = "Can't apply solutions for the device instance " + item.DeviceInstanceID + " due to invalid the device type " + item.Type + ". Error Message: " + e.Message;
                }
                // An unknown device type adds one failed entry marked HasDataError with ActionID
                // 0; ProcessExecutionResult does not count such entries against success.
                if (moduleType == Module.Undefined)
                {
                    message = "Can't apply solutions for the device instance " + item.DeviceInstanceID + " due to invalid the device type " + item.Type;
                    ResultItem = logger.Error(900000, message);

                    execution = new ExecutionDetail();
                    execution.DeviceID = item.DeviceID;
                    execution.DeviceInstanceID = item.DeviceInstanceID;
                    execution.HasDataError = true;
                    execution.ActionID = 0;
                    execution.Commands = "";
                    execution.ErrorMessage = message;
                    execution.SolutionStartTime = DateTime.Now;
                    execution.ActionStartTime = DateTime.Now;
                    execution.ActionEndTime = DateTime.Now;
                    execution.SolutionEndTime = DateTime.Now;

                    FailedExecutions.Add(execution);
                    message = "";
                    isSuccess = false;
                }
            }
            if (isSuccess)
            {
                foreach (SolutionAction solution in solutions)
                {
                    // Whole solutions after a pause are queued behind the partial copy added in
                    // the action loop, so the order is kept on resume.
                    if (isWaiting)
                    {
                        if (leftSolutions == null)
                        {
                            leftSolutions = new List<SolutionAction>();
                        }
                        leftSolutions.Add(solution);
                        continue;
                    }

                    solutionID = solution.SolutionID;

                    solutionStart = solutionEnd = DateTime.Now;

                    // Null actions and actions with a blank command name are left out, so they
                    // neither run nor take a slot in the queued actions.
                    actions = solution.actions.Where(a => a != null && a.CommandName != null && a.CommandName.Trim().Length > 0).ToArray();
                    for (int i = 0; i < actions.Length; i++)
                    {
                        ActionList actionItem = actions[i];

                        // If the pausing action was the last one of its solution, this branch is
                        // never reached for that solution and no partial copy is queued.
                        if (isWaiting)
                        {
                            if (leftSolutions == null)
                            {
                                leftSolutions = new List<SolutionAction>();
                            }
                            if (leftActions == null)
                            {
                                leftActionIndex = 0;
                                // The buffer is sized from the first skipped action to the end of
                                // the array, so if the wait starts at index 2 of 5 actions it
                                // holds 3 slots.
                                leftActions = new ActionList[actions.Length - i];
                            }
                            else
                            {
                                // leftActionIndex is local and restarts at zero with each new
                                // buffer, so slots fill in order from the first skipped action.
                                leftActionIndex++;
                            }

                            // The buffer is always filled to its end within this loop, so it is
                            // null again before the next pause.
                            leftActions[leftActionIndex] = actionItem;
                            if (i == actions.Length - 1)
                            {
                                // A copy of the solution holding the remaining actions is queued,
                                // so a resumed run starts from the first action not yet run and
                                // the solution stays whole for the later devices.
                                leftSolutions.Add(new SolutionAction { SolutionID = solution.SolutionID, SolutionName = solution.SolutionName, Rank = solution.Rank, actions = leftActions });
                                leftActions = null;
                            }
                            continue;
                        }

                        solutionStart = solutionEnd = DateTime.Now;
                        // One ExecutionDetail stands for a whole solution. It is created at the
                        // solution's first action and updated by each later action, so it ends
                        // holding the last action's IDs and times.
                        if (execution == null || i == 0)
                        {
                            execution = new ExecutionDetail();
                            execution.DeviceID = item.DeviceID;
                            execution.SolutionStartTime = solutionStart;
                            execution.DeviceInstanceID = item.DeviceInstanceID;
                            execution.HasDataError = false;
                            execution.ErrorMessage = "";

                            execution.ActionEndTime = execution.ActionStartTime = DateTime.Now;
                        }
                        execution.Commands = actionItem.CommandName;
                        execution.SolutionID = solutionID;
                        execution.SolutionSequenceID = actionItem.SolutionSequenceID;
                        execution.SolutionEndTime = solutionEnd;
                        execution.IsWaiting = false;

                        command = actionItem.CommandName;
                        commandParameters = actionItem.CommandParameters;
                        parameterList = null;

                        // The parameter JSON is a list of ActionParameter, flattened into name and
                        // value pairs with a null value left out. For example, Mode=Fast plus
                        // SolutionWaitingUI with no value gives ["Mode", "Fast",
                        // "SolutionWaitingUI"].
                        if (commandParameters != null && commandParameters.Trim().Length > 0)
                        {
                            commandParameters = commandParameters.Trim();
                            try
                            {
                                actionParaList = JsonConvert.DeserializeObject<List<ActionParameter>>(commandParameters);
                                if (actionParaList != null && actionParaList.Count > 0)
                                {
                                    parameterList = new List<object>();
                                    foreach (ActionParameter para in actionParaList)
                                    {
                                        parameterList.Add(para.Name);
                                        if (para.DataValue != null)
                                        {
                                            parameterList.Add(para.DataValue);
                                        }
                                    }
                                }
                            }
                            catch (Exception e1)
                            {
                                ResultItem = logger.Error(900000, "Can't get valid command parameter data for the action " + actionItem.ActionName + " due to " + e1.Message);
                            }
                        }

                        actionStart = actionEnd = DateTime.Now;
                        message = "";
                        isSuccess = false;
                        try
                        {
                            // One Actions object per call serves every solution of this device,
                            // and its events are forwarded like the logger's.
                            if (act == null)
                            {
                                act = new Actions(moduleType, item);
                                act.EventSender.Result += OnResult;
                                act.EventSender.Notify += OnNotify;
                                act.EventSender.Error += OnError;
                                act.EventSender.Warning += OnWarning;
                                act.EventSender.PercentageUpdate += OnPercentageUpdate;
                            }
                            if (act != null)
                            {
                                parameters = null;
                                if (parameterList != null && parameterList.Count > 0)
                                {
                                    parameters = parameterList.Select(p => p.ToString()).ToArray();
                                    // An exact "SolutionWaitingUI" parameter sets the pause before
                                    // the action runs; the action itself still runs this time.
                                    if (parameterList.FirstOrDefault(y => y.ToString() == "SolutionWaitingUI") != null)
                                    {
                                        isWaiting = true;
                                        execution.IsWaiting = isWaiting;
                                    }
                                }
                                isSuccess = act.RunAction(command, parameters);
                            }
                            else
                            {
                                message = "Can't run model " + moduleType.ToString() + " and the action " + actionItem.ActionName + " with the commandline: " + command + ", parameters: " + commandParameters;
                            }
                            if (!isSuccess)
                            {
                                // The Actions object's own result text is added to the message
                                // when it is available.
                                message = "Can't run model " + moduleType.ToString() + " and the action " + actionItem.ActionName + " with the commandline: " + command + ", parameters: " + commandParameters + (act != null && act.ActionResult() != null ? ". Action Manager Return Message: " + act.ActionResult().ToString() : "");
                            }
                        }
                        catch (Exception e)
                        {
                            isSuccess = false;
                            message = "Can't run action " + actionItem.ActionName + " with the commandline: " + command + ", parameters: " + commandParameters + ". Error Message: " + e.Message;

                        }
                        actionEnd = DateTime.Now;
                        solutionEnd = actionEnd;
                        execution.SolutionID = solutionID;
                        execution.ActionID = actionItem.ActionID;
                        execution.ActionStartTime = actionStart;
                        execution.ActionEndTime = actionEnd;
                        execution.Commands = actionItem.CommandName;
                        execution.CommandParameters = actionItem.CommandParameters;
                        execution.SolutionEndTime = solutionEnd;
                        // A failed action ends its solution: the remaining actions are skipped,
                        // any pause is cleared, and the detail moves to the failed list while the
                        // next solution starts fresh.
                        if (!isSuccess)
                        {
                            ResultItem = logger.Error(900000, message);
                            if (SuccessExecutions.FirstOrDefault(y => y.SolutionID == solutionID && y.DeviceInstanceID == item.DeviceInstanceID) != null)
                            {
                                SuccessExecutions.Remove(execution);
                            }
                            execution.ErrorMessage = message;
                            execution.IsWaiting = false;
                            isWaiting = false;
                            FailedExecutions.Add(execution);
                            message = "";
                            execution = null;
                            break;
                        }
                        else
                        {
                            // A paused success is held only in waitDetail; it is added to the
                            // success list once the response arrives.
                            if (isWaiting)
                            {
                                waitDetail = execution;
                            }
                            // add to success list
                            else if (i == actions.Length - 1 && !isWaiting)
                            {
                                if (SuccessExecutions.FirstOrDefault(y => y.SolutionID == solutionID && y.DeviceInstanceID == item.DeviceInstanceID) == null)
                                {
                                    SuccessExecutions.Add(execution);
                                    execution = null;
                                }
                            }
                        }
                    }
                    // "SolutionComplete" is sent for each solution that ends, whether it passed or
                    // failed, but not for one that paused.
                    if (!isWaiting)
                    {
                        logger.Notify(700000 + RtnCSolMgr.Code, "SolutionComplete");
                    }
                }
            }
        }
        #endregion Private Methods

        #region Internal Methods
        private static SolutionAction DetermineNextSolution(string deviceID)
        {
            return null;
        }
        #endregion

    }
}
