/*
 * xUnit tests that drive a real MTCommonAgent in process. The constructor empties the Input,
 * Output, Backup and Log folders under the app base. Start starts the agent and then opens an
 * EventsClient, and Dispose stops the agent only if that client was opened. Tasks enter in two
 * ways: as folders moved into Input/1/<ID> for the loaded IO component to find, or by publishing
 * TaskWaitingEvent on the agent's aggregator with that component as sender. Hold pins the task
 * component inside its StartTaskEvent, which keeps a task type busy. Module lists are read from
 * private properties by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using PRIRONOR.Common.AgentInterface;
using PRIRONOR.Common.AgentInterface.IOComponent;
using PRIRONOR.Common.AgentInterface.TaskComponent;
using PRIRONOR.Common.AgentParams;
using PRIRONOR.Framework.Configuration;
using Xunit;

namespace PRIRONOR.Common.AgentService.Tests
{
    /// <summary>
    /// The agent as the program joins it: its config file, the stand-ins in Components/ and a WCF client.
    /// </summary>
    public class MTCommonAgentTests : IDisposable
    {
        private static readonly String AppBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        private readonly MTCommonAgent _agent = new MTCommonAgent();
        private EventsClient _client;

        public MTCommonAgentTests()
        {
            Environment.CurrentDirectory = AppBase; //BackupDir is relative
            // Each test begins with empty folders, which the single-backup-zip and log checks rely
            // on.
            foreach (String dir in new[] { "Input", "Output", "Backup", "Log" })
            {
                if (Directory.Exists(Path.Combine(AppBase, dir)))
                {
                    Directory.Delete(Path.Combine(AppBase, dir), true);
                }
            }
        }

        public void Dispose()
        {
            // _client is null when Start was never called or its assertion failed, and in that
            // case the agent is not stopped here.
            if (_client != null)
            {
                _client.Dispose();
                _agent.Stop();
            }
        }

        private void Start()
        {
            Assert.True(_agent.Start());
            // The client calls Connect in its constructor, so it is created only after the agent
            // has started.
            _client = new EventsClient();
        }

        private Lazy<T, Dictionary<String, Object>>[] Modules<T>(String name)
        {
            // Reads a non-public instance property by name. A wrong name makes GetProperty return
            // null, and GetValue then throws a NullReferenceException.
            return (Lazy<T, Dictionary<String, Object>>[])typeof(MTCommonAgent).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_agent);
        }

        /// <summary>
        /// Lays a task of one data file, one device and two commands, C1 with its data file and C2 without.
        /// </summary>
        private static void DropTask(String taskID)
        {
            // The files are written in a staging folder and the whole folder is then moved into
            // Input, so no poll of Input sees a task folder before all its files exist.
            String staging = Path.Combine(AppBase, "Staging", taskID);
            Directory.CreateDirectory(staging);
            File.WriteAllText(Path.Combine(staging, "Task.xml"), "<MT_TASK_ALL><Items><MTStdTask><DataFile>D1</DataFile></MTStdTask></Items></MT_TASK_ALL>");
            File.WriteAllText(Path.Combine(staging, "D1.xml"), "<MT_SCALE_ALL><Items><MTStdScaleInfo><DeviceID>S1</DeviceID></MTStdScaleInfo></Items></MT_SCALE_ALL>");
            File.WriteAllText(Path.Combine(staging, "S1.xml"), "<MT_CMD_ALL><Items><MTStdCommand><MTDataGuid>C1</MTDataGuid></MTStdCommand>" +
                "<MTStdCommand><MTDataGuid>C2</MTDataGuid></MTStdCommand></Items></MT_CMD_ALL>");
            File.WriteAllText(Path.Combine(staging, "C1.xml"), "<Data />");
            // The type folder is named 1, and that name is the task type the task is handed in
            // with.
            Directory.CreateDirectory(Path.Combine(AppBase, "Input", "1"));
            // Directory.Move requires that the target folder does not exist yet.
            Directory.Move(staging, Path.Combine(AppBase, "Input", "1", taskID));
        }

        /// <summary>
        /// Hands a task in and holds the task component in its StartTaskEvent for it; returns what releases it.
        /// </summary>
        private ManualResetEventSlim Hold(String taskID, Action handIn)
        {
            // The handler runs inside the task component's StartTaskEvent publish. Blocking there
            // keeps that task running and its type slot taken, and started tells the test that the
            // task reached this point.
            ManualResetEventSlim started = new ManualResetEventSlim(), release = new ManualResetEventSlim();
            _agent.EventAggregator.GetEvent<StartTaskEvent>().Subscribe((sender, e) =>
            {
                if (sender is ITaskComponent && e.TaskID == taskID)
                {
                    started.Set();
                    // The 5 s limit lets the component go on if a test never calls Set.
                    release.Wait(5000);
                }
            });
            // The handler is subscribed before the hand-in so that the StartTaskEvent cannot be
            // missed.
            handIn();
            Assert.True(started.Wait(5000));
            return release;
        }

        /// <summary>
        /// Publishes TaskWaitingEvent as the loaded IO component does, for a task without files.
        /// </summary>
        private void HandIn(String taskID, Int32 taskType)
        {
            // The sender is the first loaded IO component, so the agent sees the event as coming
            // from that component. InputFilePath is left unset.
            _agent.EventAggregator.GetEvent<TaskWaitingEvent>().Publish(Modules<IIOComponent>("_ioModules")[0].Value,
                new CommonAgentIOParams { TaskID = taskID, TaskType = taskType });
        }

        private static Boolean Has(List<Tuple<String, Object>> received, String name, ErrorCodeEnum? code = null)
        {
            // With no code, any event of that name counts. With a code, the params are cast to
            // CommonAgentTaskParams, so only task events can be checked that way.
            return received.Any(o => o.Item1 == name && (code == null || ((CommonAgentTaskParams)o.Item2).ErrorCode == code));
        }

        [Fact]
        public void StartLoadsBothStandInsAndStopReachesClients()
        {
            Start();
            // Exactly one IO module and exactly one task module must be loaded.
            Assert.Single(Modules<IIOComponent>("_ioModules"));
            Assert.Single(Modules<ITaskComponent>("_taskModules"));

            Assert.True(_agent.Stop());
            // Stop is a run-level event with no task ID, so it is waited for under a null ID.
            Assert.True(Has(_client.WaitFor(null, r => Has(r, "Stop")), "Stop"));
        }

        [Fact]
        public void DroppedTaskRunsToItsEndAndIsBackedUp()
        {
            Start();
            DropTask("T1");

            String[] events = { "TaskWaiting", "StartTask", "ExecutingTask", "OutputTask", "CompleteTask" };
            // This waits only for the count of events; the next assertion checks their names and
            // their order.
            List<Tuple<String, Object>> received = _client.WaitFor("T1", r => r.Count >= events.Length);
            //WCFServer sends each event on a thread-pool call of its own: clients order them by EventTime
            Assert.Equal(events, received.OrderBy(o => o.Item2 is CommonAgentIOParams io ? io.EventTime : ((CommonAgentTaskParams)o.Item2).EventTime).Select(o => o.Item1));
            CommonAgentTaskParams complete = (CommonAgentTaskParams)received.Single(o => o.Item1 == "CompleteTask").Item2;
            // Two commands ran. C1 has its data file and succeeds, and C2 has none and fails,
            // which gives Total 2, Succeed 1 and Failed 1.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { complete.Total, complete.Succeed, complete.Failed });

            Assert.True(File.Exists(Path.Combine(AppBase, "Output", "1", "T1", "D1_result.xml")));
            // Single requires exactly one zip in Backup/TempFile, which the constructor's cleanup
            // makes possible.
            using (ZipFile zip = new ZipFile(Directory.GetFiles(Path.Combine(AppBase, "Backup", "TempFile"), "*.zip").Single()))
            {
                List<String> entries = zip.Cast<ZipEntry>().Select(o => o.Name).ToList();
                Assert.Contains("Input/Task.xml", entries);
                Assert.Contains("Output/D1_result.xml", entries);
            }
        }

        [Fact]
        public void GetTasksListsARunningTask()
        {
            Start();
            // T3 is held in its StartTaskEvent, so it remains the running type-1 task.
            ManualResetEventSlim release = Hold("T3", () => DropTask("T3"));
            HandIn("T5", 1); //waits behind T3
            // GetTasks must list both the running T3 and the queued T5, with T5 appearing only
            // once.
            List<CommonAgentIOParams> tasks = _client.Server.GetTasks();
            Assert.Contains(tasks, o => o.TaskID == "T3");
            Assert.Single(tasks, o => o.TaskID == "T5");
            release.Set();

            //a client lists the tasks while the agent, holding its handle, raises TaskWaiting for a new one
            Thread lister = new Thread(() => _client.Server.GetTasks());
            _agent.EventAggregator.GetEvent<TaskWaitingEvent>().Subscribe((sender, e) =>
            {
                // Only the event the agent publishes as sender for T4 starts the lister; HandIn's
                // own event has the IO component as sender.
                if (sender == _agent && e.TaskID == "T4")
                {
                    lister.Start();
                    // The handler sleeps 1 s while the lister calls GetTasks, and Join allows 5 s,
                    // so GetTasks must not block on what the agent holds while it publishes.
                    Thread.Sleep(1000);
                }
            });
            HandIn("T4", 1);
            Assert.True(lister.Join(5000));
        }

        [Fact]
        public void StartDeletesOldBackupsAndLogsAndLogsVersions()
        {
            // The old files are dated 8 days back, beyond the limit, while the recent ones keep
            // the current time and must survive.
            String[] old = { Path.Combine(AppBase, "Backup", "TempFile", "old.zip"), Path.Combine(AppBase, "Log", "old.log") };
            String[] recent = { Path.Combine(AppBase, "Backup", "TempFile", "new.zip"), Path.Combine(AppBase, "Log", "new.log") };
            foreach (String file in old.Concat(recent))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "");
            }
            foreach (String file in old)
            {
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-8)); //TempFileDays is 7
            }

            Start();
            // Deletion may finish after Start returns, so the test spins for up to 5 s.
            Assert.True(SpinWait.SpinUntil(() => !old.Any(File.Exists), 5000));
            Assert.True(recent.All(File.Exists));
            // FileShare.ReadWrite lets the test read the dated log, named yyyyMMdd.log, while the
            // logger may still have it open for writing.
            using (StreamReader log = new StreamReader(new FileStream(Path.Combine(AppBase, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // Start must log the executable name together with the assembly's file version.
                Assert.Contains("MTCommonAgent.exe " + FileVersionInfo.GetVersionInfo(typeof(MTCommonAgent).Assembly.Location).FileVersion, log.ReadToEnd());
            }
        }

        [Fact]
        public void AddTaskListRefusesUnsupportedTypesAndQueuedTaskIDs()
        {
            Start();
            // A holds the only type-1 slot, so B stays queued.
            ManualResetEventSlim release = Hold("A", () => HandIn("A", 1));
            HandIn("B", 1); //queued behind A
            // A second B with the same ID while the first is still queued must be refused with
            // ERROR_TASK_IS_EXIST. Type 2 has no task component, so C gets ERROR_TASK_NO_SUPPORT.
            HandIn("B", 1);
            HandIn("C", 2);

            Assert.True(Has(_client.WaitFor("B", r => Has(r, "ErrorTask")), "ErrorTask", ErrorCodeEnum.ERROR_TASK_IS_EXIST));
            Assert.True(Has(_client.WaitFor("C", r => Has(r, "ErrorTask")), "ErrorTask", ErrorCodeEnum.ERROR_TASK_NO_SUPPORT));
            release.Set();
        }

        [Fact]
        public void StartTaskRunsOneTaskPerTypeAndGoesOnAfterAnError()
        {
            Start();
            ManualResetEventSlim release = Hold("A", () => HandIn("A", 1)); //no task file: A ends in ErrorTask
            HandIn("B", 1);
            // While A is held, type 1 maps to A in RunningTasks and B waits in the queue.
            Assert.Equal("A", _agent.RunningTasks[1]);

            release.Set();
            // After the release, A ends in an error and B then starts, so the queue moves on after
            // a failed task.
            Assert.True(Has(_client.WaitFor("A", r => Has(r, "ErrorTask")), "ErrorTask"));
            Assert.True(Has(_client.WaitFor("B", r => Has(r, "StartTask")), "StartTask"));

            //C's component throws out of ExecuteTask: C ends in ErrorTask and D still runs
            _agent.EventAggregator.GetEvent<StartTaskEvent>().Subscribe((sender, e) =>
            {
                // The handler throws inside the component's StartTaskEvent publish, so the
                // exception is expected to leave ExecuteTask and be reported through the agent's
                // EndInvoke catch.
                if (sender is ITaskComponent && e.TaskID == "C")
                {
                    throw new IOException("device lost");
                }
            });
            HandIn("C", 1);
            HandIn("D", 1);
            Assert.True(Has(_client.WaitFor("C", r => Has(r, "ErrorTask")), "ErrorTask"));
            // D starting shows that C's slot was freed after the exception.
            Assert.True(Has(_client.WaitFor("D", r => Has(r, "StartTask")), "StartTask"));
        }

        [Fact]
        public void ReadConfigConvertsPresentSettingsAndKeepsDefaults()
        {
            String file = Path.GetTempFileName();
            // The file sets only TempFileDays and AutoBackup, each as Setting[@name]/value under
            // MTCommonAgent/GeneralSettings.
            File.WriteAllText(file, "<configuration><MTCommonAgent><GeneralSettings><Setting name=\"TempFileDays\"><value>3</value></Setting>" +
                "<Setting name=\"AutoBackup\"><value>False</value></Setting></GeneralSettings></MTCommonAgent></configuration>");

            GeneralSettings settings = ConfigManager.ReadConfig<GeneralSettings>(file);
            File.Delete(file);

            // The strings "3" and "False" are converted to the property types, and the absent
            // BackupDir keeps its constructor default.
            Assert.Equal(3, settings.TempFileDays);
            Assert.False(settings.AutoBackup);
            Assert.Equal(new GeneralSettings().BackupDir, settings.BackupDir);
        }

        [Fact]
        public void ModuleComparerCountsTheSameIDOrTypeAsOne()
        {
            Func<String, String, Lazy<ITaskComponent, Dictionary<String, Object>>> module = (id, type) =>
                new Lazy<ITaskComponent, Dictionary<String, Object>>(() => null, new Dictionary<String, Object> { { "ModuleID", id }, { "ModuleType", type } });

            // Distinct keeps the first of each equal group. A/1 is kept, A/2 shares its ID with
            // A/1, B/1 shares its type with A/1, and C/3 matches neither, which leaves A and C.
            var kept = new[] { module("A", "1"), module("A", "2"), module("B", "1"), module("C", "3") }.Distinct(new ModuleComparer<ITaskComponent>());

            Assert.Equal(new[] { "A", "C" }, kept.Select(o => o.Metadata["ModuleID"]));
        }
    }
}
