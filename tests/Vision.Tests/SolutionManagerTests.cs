/*
 * Drives SolutionManager with real processes ("true", "false", "echo", "sh") and with solution
 * json built from model objects. The tests check the returned ExecutionResult, the manager's
 * cumulative AllSuccessList and AllFailedList, and the texts raised through its Notify and Result
 * events. Pauses are driven by passing "SolutionWaitingUI" as a command argument and answered with
 * ContinueApplySolutions.
 */
using IXVEVO.Vision.HW;
using IXVEVO.Vision.HW.Devices;
using IXVEVO.Vision.MgrSol;
using IXVEVO.Vision.Models.DNA;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// SolutionManager keeps its wait state in static fields, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Vision.Tests
{
    public class SolutionManagerTests
    {
        // Each name becomes one argument of the command.
        private static ActionList Act(int id, string command, params string[] names)
        {
            // Act(2, "echo", "x") gives ID 2, name "a2", sequence 2 and the parameters
            // [{"Name":"x","DataValue":null}]; with no names, the parameters are "[]".
            return new ActionList { ActionID = id, ActionName = "a" + id, CommandName = command, SolutionSequenceID = id, CommandParameters = JsonConvert.SerializeObject(names.Select(n => new ActionParameter { Name = n })) };
        }

        private static SolutionAction Sol(int id, int rank, params ActionList[] actions)
        {
            return new SolutionAction { SolutionID = id, SolutionName = "s" + id, Rank = rank, actions = actions };
        }

        private static string Json(params SolutionAction[] solutions)
        {
            // Serializes to a top-level json array, with each solution's actions under the
            // property "actions".
            return JsonConvert.SerializeObject(solutions);
        }

        private static DeviceList Devices(params string[] instances)
        {
            DeviceList devices = new DeviceList();
            foreach (string instance in instances)
            {
                // Instance "i1" becomes DeviceID "D-i1" with type "Camera", a Module name.
                devices.Add(new Device { DeviceID = "D-" + instance, DeviceInstanceID = instance, Type = "Camera" });
            }
            return devices;
        }

        private static JsonRequest Reply(string instance, string action)
        {
            return new JsonRequest { InstanceID = instance, Action = action };
        }

        // "instance:solution" of each execution, in order.
        private static string Ids(IEnumerable<ExecutionDetail> executions)
        {
            // For example, "i1:5,i1:1" means instance i1 recorded solution 5 and then solution 1.
            return string.Join(",", executions.Select(e => e.DeviceInstanceID + ":" + e.SolutionID));
        }

        private static void AssertRejected(string message, ExecutionResult result)
        {
            Assert.False(result.IsSuccess);
            Assert.Equal(message, result.ErrorMessage);
        }

        [Fact]
        public void ApplySolutionsRunsEveryDeviceHighestRankFirst()
        {
            SolutionManager manager = new SolutionManager();
            // The solutions have ranks 1, 3 and 5, and solution 3 runs "false", which exits
            // non-zero. The expected strings show, for each device in turn, the solutions in rank
            // order 5, 3, 1, with one entry per solution even though solution 5 has two actions.
            ExecutionResult result = manager.ApplySolutions(Devices("i1", "i2"), Json(Sol(1, 1, Act(1, "true")), Sol(3, 3, Act(1, "false")), Sol(5, 5, Act(1, "echo", "x"), Act(2, "true"))));

            // One failed solution makes the whole result unsuccessful.
            Assert.False(result.IsSuccess);
            Assert.Equal("i1:5,i1:1,i2:5,i2:1", Ids(result.SuccessExecutions));
            Assert.Equal("i1:3,i2:3", Ids(result.FailedExecutions));
            // On a fresh manager, the cumulative lists equal this run's lists.
            Assert.Equal(Ids(result.SuccessExecutions), Ids(manager.AllSuccessList));
            Assert.Equal(Ids(result.FailedExecutions), Ids(manager.AllFailedList));
        }

        [Fact]
        public void ApplySolutionsRejectsBadInput()
        {
            SolutionManager manager = new SolutionManager();
            string json = Json(Sol(1, 1, Act(1, "true")));
            DeviceList phone = Devices("i1");
            ((Device)phone[0]).Type = "Phone";

            AssertRejected("Empty device list", manager.ApplySolutions(new DeviceList(), json));
            AssertRejected("invalid solution json data", manager.ApplySolutions(Devices("i1"), "not json"));
            // Solution s2 has an action with ID 0 and one whose command is blank; the expected
            // message names the solution.
            AssertRejected("Can't find actions for the solution s2", manager.ApplySolutions(Devices("i1"), Json(Sol(2, 1, Act(0, "true"), Act(1, " ")))));
            // "Phone" is not a Module name, so the device type is rejected.
            AssertRejected("Can't apply solutions for the device instance i1 due to invalid the device type Phone", manager.ApplySolutions(phone, json));
        }

        [Fact]
        public void MalformedJsonAfterAGoodRunRunsNothing()
        {
            SolutionManager manager = new SolutionManager();
            List<string> results = new List<string>();
            manager.EventSender.Result += (s, e) => results.Add(e.LogItem.LogMessage);
            // A good run comes first so that the manager holds earlier state; the later malformed
            // call must start no action of it, which leaves the Result log empty.
            manager.ApplySolutions(Devices("i1"), Json(Sol(1, 1, Act(1, "echo", "c1"))));
            results.Clear();

            AssertRejected("invalid solution json data", manager.ApplySolutions(Devices("i1"), "not json"));
            Assert.Empty(results);
        }

        [Fact]
        public void EachApplySolutionsReturnsAResultOfItsOwn()
        {
            SolutionManager manager = new SolutionManager();
            ExecutionResult first = manager.ApplySolutions(Devices("i1"), Json(Sol(1, 1, Act(1, "true"))));

            // Neither the rejected call nor the later run changes the first result object, while
            // AllSuccessList keeps adding entries from every run and nothing from the rejected
            // one.
            AssertRejected("Empty device list", manager.ApplySolutions(new DeviceList(), Json(Sol(1, 1, Act(1, "true")))));
            manager.ApplySolutions(Devices("i2"), Json(Sol(1, 1, Act(1, "true"))));
            Assert.True(first.IsSuccess);
            Assert.Equal("i1:1", Ids(first.SuccessExecutions));
            Assert.Equal("i1:1,i2:1", Ids(manager.AllSuccessList));
        }

        [Fact]
        public void PauseWaitsForTheReplyThenRunsTheRestAndTheQueuedDevices()
        {
            SolutionManager manager = new SolutionManager();
            List<string> notes = new List<string>();
            manager.EventSender.Notify += (s, e) => notes.Add(e.LogItem.LogMessage);

            // Solution 2 (rank 2) runs first, and its second action pauses device i1 before i2 has
            // started.
            manager.ApplySolutions(Devices("i1", "i2"), Json(Sol(1, 1, Act(1, "true")), Sol(2, 2, Act(1, "true"), Act(2, "true", "SolutionWaitingUI"))));
            Assert.Equal(new[] { "SolutionWaitingUI:i1" }, notes);

            // The OK reply finishes i1 with solution 1, raises "SolutionComplete", and then starts
            // i2, which pauses at the same action.
            manager.ContinueApplySolutions(Reply("i1", "Response:OK"));
            Assert.Equal(new[] { "SolutionWaitingUI:i1", "SolutionComplete", "SolutionWaitingUI:i2" }, notes);

            ExecutionResult result = manager.ContinueApplySolutions(Reply("i2", "Response:OK"));
            Assert.True(result.IsSuccess);
            Assert.Equal("i1:2,i1:1,i2:2,i2:1", Ids(result.SuccessExecutions));
        }

        [Fact]
        public void PauseLeavesTheSolutionWholeForTheQueuedDevices()
        {
            SolutionManager manager = new SolutionManager();
            List<string> notes = new List<string>();
            manager.EventSender.Notify += (s, e) => notes.Add(e.LogItem.LogMessage);

            // The pause falls between actions 1 and 3 of the only solution; after i1's reply, i2
            // must still stop at action 2.
            manager.ApplySolutions(Devices("i1", "i2"), Json(Sol(1, 1, Act(1, "true"), Act(2, "true", "SolutionWaitingUI"), Act(3, "true"))));
            manager.ContinueApplySolutions(Reply("i1", "Response:OK"));
            Assert.Equal("SolutionWaitingUI:i2", notes.Last());

            ExecutionResult result = manager.ContinueApplySolutions(Reply("i2", "Response:OK"));
            Assert.True(result.IsSuccess);
            Assert.Equal("i1:1,i2:1", Ids(result.SuccessExecutions));
        }

        [Fact]
        public void SecondPauseOnTheSameDeviceCanBeAnswered()
        {
            SolutionManager manager = new SolutionManager();
            List<string> results = new List<string>();
            manager.EventSender.Result += (s, e) => results.Add(e.LogItem.LogMessage);

            // Both solutions pause at their first action, and each reply is answered in turn. The
            // "true" actions print nothing, so their Result entries add only empty strings to the
            // concatenation "x\ny\n".
            manager.ApplySolutions(Devices("i1"), Json(Sol(5, 5, Act(1, "true", "SolutionWaitingUI"), Act(2, "echo", "x")), Sol(1, 1, Act(1, "true", "SolutionWaitingUI"), Act(2, "echo", "y"))));
            manager.ContinueApplySolutions(Reply("i1", "Response:OK"));
            ExecutionResult result = manager.ContinueApplySolutions(Reply("i1", "Response:OK"));

            Assert.Equal("x\ny\n", string.Concat(results));
            Assert.True(result.IsSuccess);
            Assert.Equal("i1:5,i1:1", Ids(result.SuccessExecutions));
        }

        [Fact]
        public void BlankCommandsAreSkippedWithoutBreakingTheQueueOrTheRecord()
        {
            SolutionManager manager = new SolutionManager();
            List<string> results = new List<string>();
            manager.EventSender.Result += (s, e) => results.Add(e.LogItem.LogMessage);

            // Solution 2 pauses at action 1 and has a blank command at action 3. Solution 1 has a
            // null action entry and an empty command. Only the echo outputs appear, in rank order,
            // and both solutions still count as successes.
            manager.ApplySolutions(Devices("i1"), Json(Sol(2, 2, Act(1, "true", "SolutionWaitingUI"), Act(2, "echo", "b"), Act(3, " "), Act(4, "echo", "d")), Sol(1, 1, null, Act(1, "echo", "c1"), Act(2, ""))));
            ExecutionResult result = manager.ContinueApplySolutions(Reply("i1", "Response:OK"));

            Assert.Equal("b\nd\nc1\n", string.Concat(results));
            Assert.True(result.IsSuccess);
            Assert.Equal("i1:2,i1:1", Ids(result.SuccessExecutions));
        }

        [Fact]
        public void NewRunDoesNotResumeAnEarlierRunsQueue()
        {
            SolutionManager manager = new SolutionManager();
            List<string> notes = new List<string>();
            manager.EventSender.Notify += (s, e) => notes.Add(e.LogItem.LogMessage);
            string json = Json(Sol(1, 1, Act(1, "true", "SolutionWaitingUI")));

            // i1 pauses with i2 queued, and an empty reply answers it. Two new runs then pause at
            // i3 (with i4 queued) and at i5. Answering i5 must raise only "SolutionComplete" and
            // record only i5, so neither i2 nor i4 is resumed.
            manager.ApplySolutions(Devices("i1", "i2"), json);
            manager.ContinueApplySolutions(Reply("i1", ""));
            manager.ApplySolutions(Devices("i3", "i4"), json);
            manager.ApplySolutions(Devices("i5"), json);
            notes.Clear();
            ExecutionResult result = manager.ContinueApplySolutions(Reply("i5", "Response:OK"));

            Assert.Equal(new[] { "SolutionComplete" }, notes);
            Assert.True(result.IsSuccess);
            Assert.Equal("i5:1", Ids(result.SuccessExecutions));
        }

        [Fact]
        public void DeclinedOrInvalidReplyRecordsTheWaitingExecutionAsFailed()
        {
            SolutionManager manager = new SolutionManager();
            manager.ApplySolutions(Devices("i1"), Json(Sol(1, 2, Act(1, "true", "SolutionWaitingUI")), Sol(2, 1, Act(1, "true"))));
            // Declining the rank-2 solution's pause leaves exactly one failed execution and no
            // success, so solution 2 (rank 1) is not recorded.
            ExecutionResult result = manager.ContinueApplySolutions(Reply("i1", "Response:No"));
            AssertRejected("User declined the action", result);
            Assert.Equal("User declined the action", Assert.Single(result.FailedExecutions).ErrorMessage);
            Assert.Empty(result.SuccessExecutions);

            manager.ApplySolutions(Devices("i1"), Json(Sol(1, 1, Act(1, "true", "SolutionWaitingUI"))));
            // An empty reply text counts as an invalid response.
            result = manager.ContinueApplySolutions(Reply("i1", ""));
            AssertRejected("UI Response is invalid", result);
            Assert.Equal("UI Response is invalid", Assert.Single(result.FailedExecutions).ErrorMessage);
        }

        [Fact]
        public void EventSenderForwardsLoggerAndActionEvents()
        {
            SolutionManager manager = new SolutionManager();
            List<string> notes = new List<string>(), errors = new List<string>(), results = new List<string>();
            manager.EventSender.Notify += (s, e) => notes.Add(e.LogItem.LogMessage);
            manager.EventSender.Error += (s, e) => errors.Add(e.LogItem.LogMessage);
            manager.EventSender.Result += (s, e) => results.Add(e.LogItem.LogMessage);

            // Solution 1 (rank 2) echoes "hello". Solution 2 runs sh, which writes "boom" to
            // stderr and exits with 3. Because Actions appends stderr to the output, the failure
            // message must contain both the command line and "boom", and that same text must
            // appear as an Error event.
            ExecutionResult result = manager.ApplySolutions(Devices("i1"), Json(Sol(1, 2, Act(1, "echo", "hello")), Sol(2, 1, Act(1, "sh", "-c", "echo boom >&2; exit 3"))));

            Assert.Contains("hello\n", results);
            Assert.Contains("SolutionComplete", notes);
            string failure = Assert.Single(result.FailedExecutions).ErrorMessage;
            Assert.Contains("with the commandline: sh", failure);
            Assert.Contains("boom", failure);
            Assert.Contains(failure, errors);
        }
    }
}
