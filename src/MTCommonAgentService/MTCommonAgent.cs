/*
 * Coordinates test tasks between MEF-loaded input/output components and task components, and
 * reports every state change to local subscribers and to WCF clients. Start calls Init, which
 * creates the task collections and composes components from the Components and Lib folders.
 * OnImportsSatisfied then filters and initialises those components, and LoadComponents finishes by
 * calling SubscribeEvents. An IO start request is checked and queued per task type by AddTaskList,
 * task-component callbacks move it through SetTaskStatus, and the IO completion backs up its files
 * and drops it from the current list. The waiting queues, the current list and RunningTasks are
 * shared across threads and guarded by one AutoResetEvent used as a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using PRIRONOR.Common.AgentInterface;
using PRIRONOR.Common.AgentInterface.CommonAgent;
using PRIRONOR.Common.AgentInterface.IOComponent;
using PRIRONOR.Common.AgentInterface.TaskComponent;
using PRIRONOR.Common.AgentParams;
using PRIRONOR.Framework.Configuration;
using PRIRONOR.Framework.LogManager;

namespace PRIRONOR.Common.AgentService
{
    /// <summary>
    /// 计量测试核心类
    /// </summary>
    [Export(typeof(ICommonAgent))]
    [ExportMetadata("ModuleName", "MTCommonAgent")]
    [ExportMetadata("ModuleID", "7175D11A-0721-43DF-9549-7E82CEB86285")]
    public partial class MTCommonAgent : AbstractSubscribeEvents, ICommonAgent, IBaseComponent, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Hosts _WCFServer as a WCF service; it is created and opened in Start and closed in Stop
        /// if it was ever created.
        /// </summary>
        private ServiceHost _ServiceHost;
        /// <summary>
        /// Created once in the constructor, so the RaiseEvent methods can broadcast through it even
        /// before Start; it also answers task queries through OnGetTasks.
        /// </summary>
        private WCFServer _WCFServer;

        /// <summary>
        /// Acts as a non-reentrant lock over _CurrentWaitingTasks, _CurrentTasks and RunningTasks:
        /// it starts signaled, WaitOne lets one thread in and unsignals it, and Set lets the next
        /// one in. A thread that already holds it and calls WaitOne again blocks forever, for
        /// example by calling SetTaskStatus from inside AddTaskList, so the guarded methods must
        /// never nest.
        /// </summary>
        private AutoResetEvent _waitHandle = new AutoResetEvent(true);

        /// <summary>
        /// Pending requests grouped by task type, with TaskType values as keys; AddTaskList checks
        /// every queue, so a TaskID is accepted into only one queue across all types.
        /// </summary>
        private Dictionary<int, Queue<CommonAgentIOParams>> _CurrentWaitingTasks;
        /// <summary>
        /// Requests that are waiting or running and whose status SetTaskStatus updates; AddTaskList
        /// adds the same object as the queued one, and it leaves only on PENDING or ERROR status or
        /// when Stop clears the list.
        /// </summary>
        private List<CommonAgentIOParams> _CurrentTasks;

        /// <summary>
        /// 输入输出组件
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        private Lazy<IIOComponent, Dictionary<String, Object>>[] _ioModules { get; set; }

        /// <summary>
        /// 测试组件
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        private Lazy<ITaskComponent, Dictionary<String, Object>>[] _taskModules { get; set; }

        #region 组件事件处理

        /// <summary>
        /// 测试组件测试信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void TaskInfo(ITaskComponent sender, CommonAgentRunParams e)
        {
            MTLogger.WriteLog("MTCommAgent Task Info", LogLevel.Debug); //日志
            this.RaiseEventInfo(e);
        }

        /// <summary>
        /// 测试组件测试错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void TaskErrorTask(ITaskComponent sender, CommonAgentTaskParams e)
        {
            MTLogger.WriteLog("MTCommAgent Task Error Task", LogLevel.Debug); //日志

            // RunningTask and the RunningTasks entry for this task type are both cleared before
            // StartTask is called at the end.
            this.RunningTask = false;
            // WaitOne already unsignals the event, so the Reset after it has no further effect;
            // the same pair recurs in every guarded block below.
            this._waitHandle.WaitOne(); //线程同步
            this._waitHandle.Reset();
            if (this.RunningTasks.ContainsKey(e.TaskType))
            {
                this.RunningTasks.Remove(e.TaskType);
            }
            this._waitHandle.Set();

            // ERROR status also removes the request from _CurrentTasks, so WCFServer_OnGetTasks no
            // longer lists a failed task.
            this.SetTaskStatus(e.TaskID, e.TaskType, TaskStatusEnum.ERROR); //设置错误状态

            this.RaiseEventTaskError(e, new MTCommonAgentException(e.ErrorMessage, e.ErrorCode)); //触发事件
            // StartTask is called only after the error has been broadcast.
            this.StartTask(); //启动任务
        }

        /// <summary>
        /// 测试组件测试完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void TaskCompleteTask(ITaskComponent sender, CommonAgentTaskParams e)
        {
            MTLogger.WriteLog("MTCommAgent Task Complete Task", LogLevel.Debug); //日志        

            this.RunningTask = false;
            this._waitHandle.WaitOne(); //线程同步
            this._waitHandle.Reset();
            if (this.RunningTasks.ContainsKey(e.TaskType))
            {
                this.RunningTasks.Remove(e.TaskType);
            }
            this._waitHandle.Set();

            // Set on the event argument as well, since subscribers receive e itself rather than
            // the stored request.
            e.TaskStatus = TaskStatusEnum.COMPLETED;
            // COMPLETED keeps the request in _CurrentTasks. It is removed only when the IO
            // component reports completion and IOCompleteTask sets PENDING, which lets
            // AutoBackupFiles still find it there.
            this.SetTaskStatus(e.TaskID, e.TaskType, TaskStatusEnum.COMPLETED); //设置任务完成状态

            RaiseEventOutputTask(e); //输出任务触发事件

            this.StartTask(); //启动任务
        }

        /// <summary>
        /// 测试组件测试进行中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void TaskExecutingTask(ITaskComponent sender, CommonAgentTaskParams e)
        {
            MTLogger.WriteLog("MTCommAgent Task Executing Task", LogLevel.Debug); //日志        

            // Progress reports keep the request EXECUTING and still listed in _CurrentTasks.
            this.SetTaskStatus(e.TaskID, e.TaskType, TaskStatusEnum.EXECUTING); //设置执行任务状态

            RaiseEventExecutingTask(e); //执行任务触发事件
        }

        /// <summary>
        /// 测试组件测试开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void TaskStartTask(ITaskComponent sender, CommonAgentTaskParams e)
        {
            MTLogger.WriteLog("MTCommAgent Task Start Task", LogLevel.Debug); //日志        

            // Start and progress both map to EXECUTING; only the event raised afterwards differs.
            this.SetTaskStatus(e.TaskID, e.TaskType, TaskStatusEnum.EXECUTING); //设置执行任务状态

            RaiseEventStartTask(e); //执行任务触发事件
        }

        /// <summary>
        /// 输入输出组件执行任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void IOStartTask(IIOComponent sender, CommonAgentIOParams e)
        {
            MTLogger.WriteLog("MTCommAgent IO Start Task", LogLevel.Debug); //日志        

            // A rejected request, whether of an unsupported type or a duplicate ID, is reported
            // inside AddTaskList, yet StartTask below is still called.
            this.AddTaskList(e); //请求任务列表加入任务

            //执行任务
            this.StartTask();
        }

        /// <summary>
        /// 输入输出组件任务完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void IOCompleteTask(IIOComponent sender, CommonAgentTaskParams e)
        {
            MTLogger.WriteLog("MTCommAgent IO Complete Task", LogLevel.Debug); //日志

            //自动备份文件
            this.AutoBackupFiles(e.TaskID, e.TaskType);

            // Must come after AutoBackupFiles: PENDING removes the request from _CurrentTasks, and
            // the backup looks the request up there to find its input and output files.
            this.SetTaskStatus(e.TaskID, e.TaskType, TaskStatusEnum.PENDING); //设置任务挂起

            RaiseEventCompleteTask(e); //触发事件
        }

        /// <summary>
        /// 输入输出组件错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void IOError(IIOComponent sender, CommonAgentRunParams e)
        {
            MTLogger.WriteLog("MTCommAgent IO Error", LogLevel.Debug); //日志
            // IO errors carry no task, so they go out as agent-wide errors and no task status
            // changes.
            this.RaiseEventError(e, new MTCommonAgentException(e.ErrorMessage, e.ErrorCode)); //触发事件
        }

        /// <summary>
        /// 输入输出组件提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void IOInfo(IIOComponent sender, CommonAgentRunParams e)
        {
            MTLogger.WriteLog("MTCommAgent IO Info", LogLevel.Debug); //日志
            this.RaiseEventInfo(e);
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 任务输出事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventOutputTask(CommonAgentTaskParams e)
        {
            // Each RaiseEvent method follows the same order: stamp EventTime on the argument, log,
            // publish to the EventAggregator when one is set, then broadcast through the WCF
            // server. The local publish is skipped while EventAggregator is null, but the
            // broadcast runs either way.
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("Task <" + e.TaskID + "> Output", LogLevel.Debug); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<OutputTaskEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastOutputTaskEvent(e);
        }

        /// <summary>
        /// 任务等待事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventTaskWaiting(CommonAgentIOParams e)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("Task <" + e.TaskID + "> Waiting", LogLevel.Info); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<TaskWaitingEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastTaskWaitingEvent(e);
        }

        /// <summary>
        /// 任务开始事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventStartTask(CommonAgentTaskParams e)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("Task <" + e.TaskID + "> Start", LogLevel.Info); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<StartTaskEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastStartTaskEvent(e);
        }

        /// <summary>
        /// 任务完成事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventCompleteTask(CommonAgentTaskParams e)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("Task <" + e.TaskID + "> Complete", LogLevel.Info); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<CompleteTaskEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastCompleteTaskEvent(e);
        }

        /// <summary>
        /// 任务错误事件
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ex"></param>
        public void RaiseEventTaskError(CommonAgentTaskParams e, MTCommonAgentException ex)
        {
            e.EventTime = DateTime.Now;
            // Logged at Error level with the exception attached, while subscribers receive only
            // the task argument.
            MTLogger.WriteLog("Task <" + e.TaskID + "> Error", ex, LogLevel.Error); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ErrorTaskEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastErrorTaskEvent(e);
        }

        /// <summary>
        /// 任务执行事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventExecutingTask(CommonAgentTaskParams e)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("Task <" + e.TaskID + "> Executing Total = " + e.Total + " Succeed = " + e.Succeed + " Failed = " + e.Failed + " Error = " + e.ErrorMessage, LogLevel.Debug); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ExecutingTaskEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastExecutingTaskEvent(e);
        }

        /// <summary>
        /// 启动事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventStart(CommonAgentRunParams e)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("MTCommonAgent Start", LogLevel.Info); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<StartEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastStartEvent(e);
        }

        /// <summary>
        /// 停止事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventStop(CommonAgentRunParams e)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("MTCommonAgent Stop", LogLevel.Info); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<StopEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastStopEvent(e);
        }

        /// <summary>
        /// 错误事件
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ex"></param>
        public void RaiseEventError(CommonAgentRunParams e, MTCommonAgentException ex)
        {
            e.EventTime = DateTime.Now;
            MTLogger.WriteLog("MTCommonAgent Error = ", ex, LogLevel.Error); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ErrorEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastErrorEvent(e);
        }

        /// <summary>
        /// 提示事件
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEventInfo(CommonAgentRunParams e)
        {
            e.EventTime = DateTime.Now;
            // Joins the info strings, each followed by a space: ["A","B"] gives "A B ". A null
            // list logs an empty string, and the event is still published.
            String msg = "";
            if (e.EventInfo != null)
            {
                foreach (String m in e.EventInfo)
                {
                    msg += m + " ";
                }
            }
            MTLogger.WriteLog("MTCommonAgent Info = ", msg, LogLevel.Info); //日志
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<InfoEvent>().Publish(this, e);
            }

            this._WCFServer.BroadcastInfoEvent(e);
        }
        #endregion

        /// <summary>
        /// 加入任务列表
        /// </summary>
        /// <param name="e"></param>
        private void AddTaskList(CommonAgentIOParams e)
        {
            // The whole check-and-enqueue runs under the lock, so two requests with the same
            // TaskID cannot both pass the duplicate check; finally releases the lock on every
            // exit, including the early returns.
            try
            {
                //线程同步
                this._waitHandle.WaitOne();
                this._waitHandle.Reset();

                // Built only to describe a rejection in an error event; an accepted request is
                // queued as e itself.
                CommonAgentTaskParams task = new CommonAgentTaskParams
                {
                    TaskID = e.TaskID,
                    TaskStatus = TaskStatusEnum.WAITING,
                    TaskType = e.TaskType,
                };

                //检查是否负责的任务
                if (this._taskModules.Where(o => o.Value.TaskType == e.TaskType).Count() == 0) //是否负责TaskID
                {
                    // A task type is supported only if some loaded task module reports that
                    // TaskType, so with no modules every request is rejected here. The error event
                    // is raised while the lock is still held.
                    task.TaskStatus = TaskStatusEnum.ERROR;
                    task.ErrorCode = ErrorCodeEnum.ERROR_TASK_NO_SUPPORT;
                    task.ErrorMessage = ErrorCodeEnum.ERROR_TASK_NO_SUPPORT.ToString();

                    this.RaiseEventTaskError(task, new MTCommonAgentException(ErrorCodeEnum.ERROR_TASK_NO_SUPPORT.ToString(), ErrorCodeEnum.ERROR_TASK_NO_SUPPORT));
                    return;
                }

                //加入等待队列            
                if (!this._CurrentWaitingTasks.ContainsKey(e.TaskType))
                {
                    // The queue for the type is created before the duplicate check, so it remains,
                    // possibly empty, even when the request is then rejected.
                    this._CurrentWaitingTasks.Add(e.TaskType, new Queue<CommonAgentIOParams>());
                }

                //检查队列是否已经存在
                foreach (Queue<CommonAgentIOParams> queue in this._CurrentWaitingTasks.Values)
                {
                    // The duplicate check spans the queues of every type and compares TaskID only;
                    // _CurrentTasks is not consulted at this point.
                    if (queue.Where(o => o.TaskID == e.TaskID).Count() > 0)
                    {
                        task.TaskStatus = TaskStatusEnum.ERROR;
                        task.ErrorCode = ErrorCodeEnum.ERROR_TASK_IS_EXIST;
                        task.ErrorMessage = ErrorCodeEnum.ERROR_TASK_IS_EXIST.ToString();

                        this.RaiseEventTaskError(task, new MTCommonAgentException(ErrorCodeEnum.ERROR_TASK_IS_EXIST.ToString(), ErrorCodeEnum.ERROR_TASK_IS_EXIST));
                        return;
                    }
                }

                this._CurrentWaitingTasks[e.TaskType].Enqueue(e); //加入等待队列

                // Skips the add when the TaskID is already current, so this path leaves at most
                // one entry per TaskID in _CurrentTasks.
                if (this._CurrentTasks.Where(o => o.TaskID == e.TaskID).Count() <= 0)
                {
                    this._CurrentTasks.Add(e); //加入当前任务列表
                }

                //调用等待任务事件
                this.RaiseEventTaskWaiting(e);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, LogLevel.Error);
                // Any unexpected failure becomes an agent-wide error event rather than a task
                // error.
                this.RaiseEventError(new CommonAgentRunParams { ErrorMessage = ex.Message, ErrorCode = ErrorCodeEnum.ERROR }, new MTCommonAgentException(ex.Message, ErrorCodeEnum.ERROR, ex));
            }
            finally
            {
                this._waitHandle.Set();
            }
        }

        /// <summary>
        /// 设置任务状态
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="taskType"></param>
        /// <param name="status"></param>
        private void SetTaskStatus(String taskID, Int32 taskType, TaskStatusEnum status)
        {
            // Single throws when no request or more than one request matches the ID and type, and
            // the empty catch swallows that, so a status change for an unknown task is silently
            // ignored. The lock is released in finally either way.
            try
            {
                //线程同步
                this._waitHandle.WaitOne();
                this._waitHandle.Reset();

                this._CurrentTasks.Where(o => o.TaskID == taskID && o.TaskType == taskType).Single().TaskStatus = status;

                // PENDING and ERROR end tracking by removing the request, so any later status
                // change for it finds no match and is swallowed.
                if (status == TaskStatusEnum.PENDING || status == TaskStatusEnum.ERROR) //挂起，错误移除任务
                {
                    this._CurrentTasks.Remove(this._CurrentTasks.Where(o => o.TaskID == taskID && o.TaskType == taskType).Single());
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this._waitHandle.Set();
            }
        }

        /// <summary>
        /// 自动备份文件
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="taskType"></param>
        private void AutoBackupFiles(String taskID, Int32 taskType)
        {
            // Collects the request's input and output file sets and, when AutoBackup is on, zips
            // them into a new archive under BackupDir. Every failure is swallowed, so a backup
            // problem never stops the completion that follows.
            try
            {
                List<String> ListInput = new List<string>();
                List<String> ListOutput = new List<string>();
                // Settings are reread from ConfigFile on each call, so a changed AutoBackup or
                // BackupDir applies from the next completion on.
                GeneralSettings settings = ConfigManager.ReadConfig<GeneralSettings>(this.ConfigFile);

                //备份文件
                this._waitHandle.WaitOne(); //线程同步
                this._waitHandle.Reset();
                // Only this lookup runs under the lock; the file scanning and zipping below run
                // without it.
                CommonAgentIOParams task = _CurrentTasks.Where(o => o.TaskID == taskID && o.TaskType == taskType).SingleOrDefault();
                this._waitHandle.Set();
                // When no matching request is current, for example one already set to PENDING,
                // nothing is backed up.
                if (task == null)
                {
                    return;
                }
                // Both lists are built even when AutoBackup is off.
                ListInput = GetFileList(task.InputFilePath);
                ListOutput = GetFileList(task.OutputFilePath);

                //备份
                if (settings.AutoBackup)
                {
                    if (!Directory.Exists(settings.BackupDir))
                    {
                        Directory.CreateDirectory(settings.BackupDir);
                    }

                    // The archive is named after the current time in yyyyMMddHHmmssfff form. If
                    // NAME.zip exists, the loop tries NAME_1.zip, NAME_2.zip and so on until it
                    // finds a free name.
                    String file = Path.Combine(settings.BackupDir, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                    String file1 = file;
                    Int32 i = 0;
                    while (File.Exists(file + ".zip"))
                    {
                        i++;
                        file = file1 + "_" + i.ToString();
                    }

                    //创建ZIP压缩文件
                    ICSharpCode.SharpZipLib.Zip.ZipFile zf = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(file + ".zip");
                    try
                    {
                        // All files are added in one update batch that is written on CommitUpdate;
                        // entries go under Input\ or Output\ with only their file name, so the
                        // source folder structure is not kept.
                        zf.BeginUpdate(); //开始对压缩文件作出变更
                        //加入数据
                        for (Int32 j = 0; j < ListInput.Count; j++)
                        {
                            zf.Add(ListInput[j], "Input\\" + Path.GetFileName(ListInput[j]));
                        }
                        for (Int32 j = 0; j < ListOutput.Count; j++)
                        {
                            zf.Add(ListOutput[j], "Output\\" + Path.GetFileName(ListOutput[j]));
                        }
                        zf.CommitUpdate(); //提交变更
                        zf.Close();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Close runs again in finally so the archive is closed even when adding a
                        // file throws.
                        zf.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="taskFile"></param>
        /// <returns></returns>
        private List<String> GetFileList(String taskFile)
        {
            // Walks the chain of XML files a task file refers to, each resolved in the task file's
            // own directory: every task item's DataFile.xml and its _result.xml, every scale's
            // DeviceID.xml and every command's MTDataGuid.xml. A missing file only prunes that
            // branch. For example, C:\in\job.xml with DataFile D1 yields job.xml, D1.xml,
            // D1_result.xml, then the device files named in D1.xml.
            List<String> ListFile = new List<string>();

            try
            {
                // A missing or null path gives an empty list.
                if (!File.Exists(taskFile))
                {
                    return ListFile;
                }

                ListFile.Add(taskFile);

                // Bare names below are prefixed with this directory, so references are always
                // looked up beside the task file.
                String path = Path.GetDirectoryName(taskFile) + Path.DirectorySeparatorChar;
                //读取TASK
                MTStdDataExchange.Entity.MT_TASK_ALL TASK = MTStdDataExchange.DataInput.MTCommonDataInput.TaskInput(taskFile);

                foreach (MTStdDataExchange.Entity.MTStdTask task in TASK.Items)
                {
                    if (File.Exists(path + task.DataFile + ".xml"))
                    {
                        ListFile.Add(path + task.DataFile + ".xml");
                        // The result name drops anything after the last dot of DataFile: a
                        // DataFile of A.B gives A_result.xml.
                        String filename = path + Path.GetFileNameWithoutExtension(path + task.DataFile) + "_result.xml";
                        if (File.Exists(filename))
                        {
                            ListFile.Add(filename);
                        }
                        //读取SCALEINFO
                        MTStdDataExchange.Entity.MT_SCALE_ALL SCALE = MTStdDataExchange.DataInput.MTCommonDataInput.ScaleInfoInput(path + task.DataFile + ".xml");

                        //读取CMD文件
                        foreach (MTStdDataExchange.Entity.MTStdScaleInfo scale in SCALE.Items)
                        {
                            //获取设备
                            if (File.Exists(path + scale.DeviceID + ".xml"))
                            {
                                ListFile.Add(path + scale.DeviceID + ".xml");
                                MTStdDataExchange.Entity.MT_CMD_ALL CMD = MTStdDataExchange.DataInput.MTCommonDataInput.CommandInput(path + scale.DeviceID + ".xml");

                                //获取命令

                                foreach (MTStdDataExchange.Entity.MTStdCommand command in CMD.Items)
                                {
                                    if (File.Exists(path + command.MTDataGuid + ".xml"))
                                    {
                                        ListFile.Add(path + command.MTDataGuid + ".xml");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // A parse failure stops the walk, but the files already found are still returned.
            return ListFile;
        }

        #region ICommonAgent 成员
        /// <summary>
        /// 是否已使用
        /// </summary>
        public Boolean Used { get; private set; }

        /// <summary>
        /// 组件ID
        /// </summary>
        public String ComponentID { get; private set; }

        /// <summary>
        /// 组件名称
        /// </summary>
        public String ComponentName { get; private set; }

        /// <summary>
        /// 是否有运行测试
        /// </summary>
        public Boolean RunningTask { get; private set; }

        /// <summary>
        /// 是否有运行中
        /// </summary>
        public Boolean Running { get; private set; }

        /// <summary>
        /// 配置文件
        /// </summary>
        public String ConfigFile { get; protected set; }

        /// <summary>
        /// 正在运行的任务ID
        /// </summary>
        public Dictionary<Int32, String> RunningTasks { get; private set; }

        /// <summary>
        /// Sets a default ConfigFile beside the executable, reads the component name and ID from
        /// this class's own ExportMetadata attributes, and creates the WCF server whose task query
        /// is answered by WCFServer_OnGetTasks. The task collections are created in Init, not here.
        /// </summary>
        public MTCommonAgent()
        {
            this.ConfigFile = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "MTCommonAgent.exe.config");

            //获取组件名称
            ExportMetadataAttribute[] exa = this.GetType().GetCustomAttributes(typeof(ExportMetadataAttribute), true) as ExportMetadataAttribute[];
            if (exa != null)
            {
                foreach (ExportMetadataAttribute _exa in exa)
                {
                    if (_exa.Name == "ModuleName")
                    {
                        this.ComponentName = _exa.Value.ToString();
                    }
                    //获取组件ID
                    if (_exa.Name == "ModuleID")
                    {
                        this.ComponentID = _exa.Value.ToString();
                    }
                }
            }
            this._WCFServer = new WCFServer();
            this._WCFServer.OnGetTasks += new WCFServer.GetTasksEvent(this.WCFServer_OnGetTasks);
        }

        /// <summary>
        /// 获取任务方法
        /// </summary>
        /// <returns></returns>
        private List<CommonAgentIOParams> WCFServer_OnGetTasks()
        {
            // Returns a copy taken under the lock, so callers can enumerate it without holding the
            // lock.
            List<CommonAgentIOParams> tasks = new List<CommonAgentIOParams>();
            try
            {
                //线程同步
                this._waitHandle.WaitOne();
                this._waitHandle.Reset();

                tasks.AddRange(this._CurrentTasks);
                foreach (int i in this._CurrentWaitingTasks.Keys)
                {
                    // AddTaskList stores the same request object in a waiting queue and in
                    // _CurrentTasks; Except leaves out items already in the result, so such a
                    // request is listed once.
                    tasks.AddRange(this._CurrentWaitingTasks[i].Except(tasks).ToList()); //等待的任务已在当前任务列表中
                }
            }
            catch (Exception ex)
            {
                // On failure, the list gathered so far is returned.
                MTLogger.WriteLog(ex.Message, ex, LogLevel.Error);
            }
            finally
            {
                this._waitHandle.Set();
            }

            return tasks;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public Boolean Start()
        {
            // Order matters here: Init must compose and filter the modules before they are
            // started, and the WCF host opens only after the collections its task query reads
            // exist. A failing module Start or host Open is swallowed and Start still returns
            // true; only an exception outside those blocks, such as one from Init, makes it return
            // false.
            try
            {
                //线程启动日志文件
                Thread thead = new Thread(this.TheadLogFile);
                // A background thread does not keep the process alive, so the endless cleanup loop
                // ends with the process.
                thead.IsBackground = true;
                thead.Start();

                //初始化
                this.Init(this.ConfigFile);

                //启动输入输出服务
                Array.ForEach(this._ioModules, l =>
                {
                    try
                    {
                        l.Value.Start();
                    }
                    catch (Exception)
                    {
                    }
                });

                //启动测试服务
                Array.ForEach(this._taskModules, l =>
                {
                    try
                    {
                        l.Value.Start();
                    }
                    catch (Exception)
                    {
                    }
                });

                try
                {
                    //启动WCF
                    this._ServiceHost = new ServiceHost(this._WCFServer);
                    this._ServiceHost.Open();
                }
                catch (Exception)
                {
                }                

                this.RaiseEventStart(new CommonAgentRunParams());

                // Running becomes true only after the start event has been raised.
                this.Running = true;

                return true;
            }
            catch (Exception ex)
            {
                this.Running = false;
                this.RaiseEventError(new CommonAgentRunParams { ErrorCode = ErrorCodeEnum.ERROR, ErrorMessage = ex.Message },
                    new MTCommonAgentException(ex.Message, ErrorCodeEnum.ERROR, ex));
                return false;
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public Boolean Stop()
        {
            // Modules are stopped before the stop event and before _CurrentTasks is cleared. The
            // waiting queues and RunningTasks are not cleared here, and the host is closed last.
            try
            {
                //停止输入输出服务
                Array.ForEach(this._ioModules, l =>
                {
                    try
                    {
                        l.Value.Stop();
                    }
                    catch (Exception)
                    {
                    }
                });

                //停止测试服务
                Array.ForEach(this._taskModules, l =>
                {
                    try
                    {
                        l.Value.Stop();
                    }
                    catch (Exception)
                    {
                    }
                });

                this.Running = false;

                this.RaiseEventStop(new CommonAgentRunParams());
                this._waitHandle.WaitOne(); //线程同步
                this._waitHandle.Reset();
                this._CurrentTasks.Clear();
                this._waitHandle.Set();
                //停止WCF
                if (this._ServiceHost != null)
                {
                    this._ServiceHost.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                this.Running = false;
                this.RaiseEventError(new CommonAgentRunParams { ErrorCode = ErrorCodeEnum.ERROR, ErrorMessage = ex.Message },
                    new MTCommonAgentException(ex.Message, ErrorCodeEnum.ERROR, ex));
                return false;
            }
        }

        private delegate void ExecuteTask(CommonAgentIOParams e);
        #endregion

        #region IBaseComponent 成员
        /// <summary>
        /// 装载组件服务
        /// </summary>
        private void LoadComponents()
        {
            //扩展组件路径
            String appBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // Components are composed only when the Components folder exists. Its root, every
            // subfolder at any depth and Lib, when present, each get a DirectoryCatalog, plus the
            // assembly that defines EventAggregator.
            String libDir = Path.Combine(appBase, "Lib");
            String MTCommonAgentDir = Path.Combine(appBase, "Components");
            if (Directory.Exists(MTCommonAgentDir))
            {
                String[] subDir = Directory.GetDirectories(MTCommonAgentDir, "*", SearchOption.AllDirectories);

                List<ComposablePartCatalog> lstCatalog = new List<ComposablePartCatalog>();
                lstCatalog.Add(new DirectoryCatalog(MTCommonAgentDir));
                if (Directory.Exists(libDir))
                {
                    lstCatalog.Add(new DirectoryCatalog(libDir));
                }
                foreach (String dir in subDir)
                {
                    lstCatalog.Add(new DirectoryCatalog(dir));
                }

                //加入EventAggregator
                lstCatalog.Add(new AssemblyCatalog(typeof(EventAggregator).Assembly));

                //创建组合目录
                AggregateCatalog catalog = new AggregateCatalog(lstCatalog.ToArray());
                //装载组件
                CompositionContainer container = new CompositionContainer(catalog);
                // One new EventAggregator is registered as the IEventAggregator export, so every
                // part composed here shares that instance.
                container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
                // Fills the module arrays on this instance, which runs OnImportsSatisfied before
                // the call returns.
                container.SatisfyImportsOnce(this);
            }

            //订阅组件事件
            this.SubscribeEvents();
        }

        /// <summary>
        /// 线程记录日志文件
        /// </summary>
        private void TheadLogFile()
        {
            // Logs component versions and cleans up once at startup, then wakes every ten minutes.
            // It cleans up again only when a wake falls between 00:00 and 00:09, and since wakes
            // are at least ten minutes apart, that happens at most once per night.
            this.LogFileInfo();

            this.DeleteFiles();
            while (true)
            {//10分钟
                // 10 * 60 * 1000 = 600000 ms, that is ten minutes.
                Thread.Sleep(10 * 60 * 1000);
                DateTime dtNow = DateTime.Now;
                if (dtNow.Hour < 1)
                {
                    if (DateTime.Now.Minute < 10)
                    {//每天零点后的10分钟内启动
                        DeleteFiles();
                    }
                }
            }
        }

        /// <summary>
        /// 删除临时文件
        /// </summary>
        private void DeleteFiles()
        {
            try
            {
                MTLogger.WriteLog("MTCommonAgent Delete Temp File", LogLevel.Debug); //日志

                // Applies the same age limit, TempFileDays from the config, to BackupDir and to
                // the Log folder beside the executable; the config is reread on each run.
                Int64 deleteCount = 0;

                //读取配置
                GeneralSettings settings = ConfigManager.ReadConfig<GeneralSettings>(this.ConfigFile);

                //删除数据文件
                deleteCount += this.DeleteTempFiles(settings.BackupDir, settings.TempFileDays);

                //删除日志文件
                String logDir = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Log");
                deleteCount += this.DeleteTempFiles(logDir, settings.TempFileDays);

                MTLogger.WriteLog("MTCommonAgent Delete Temp File Count = " + deleteCount, LogLevel.Debug); //日志
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog("MTCommonAgent Delete Temp File Error", LogLevel.Error); //日志
                MTLogger.WriteLog(ex.Message, ex, LogLevel.Error); //日志
            }
        }

        /// <summary>
        /// 删除临时文件
        /// </summary>
        /// <param name="dataPath"></param>
        /// <param name="days"></param>
        /// <returns></returns>
        private Int64 DeleteTempFiles(String dataPath, Int32 days)
        {
            // Looks only at the top-level entries of dataPath. A file or folder last written more
            // than days ago is deleted, a folder together with its contents, and each counts as
            // one. With days = 7, an entry written 7.5 days ago is removed and one written exactly
            // 7 days ago is kept. A missing folder returns 0, and entries that fail to delete are
            // skipped and not counted.
            Int32 deleteCount = 0;

            if (Directory.Exists(dataPath))
            {
                DirectoryInfo dir = new DirectoryInfo(dataPath);
                FileSystemInfo[] fils = dir.GetFileSystemInfos();
                for (Int32 I = 0; I < fils.Length; I++)
                {
                    TimeSpan ts = DateTime.Now.Subtract(fils[I].LastWriteTime);
                    if (ts.TotalDays > days)
                    {
                        try
                        {
                            if (fils[I].GetType() == typeof(FileInfo))
                            {
                                fils[I].Delete();
                                deleteCount++;
                            }
                            else if (fils[I].GetType() == typeof(DirectoryInfo))
                            {
                                Directory.Delete(fils[I].FullName, true);
                                deleteCount++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return deleteCount;
        }

        /// <summary>
        /// 日志文件信息
        /// </summary>
        private void LogFileInfo()
        {
            // Writes one Info line per exe and dll found at the top level of the application
            // folder and at any depth in Lib and Components, giving name, file version, assembly
            // version, product version and comments.
            try
            {
                MTLogger.WriteLog("MTCommonAgent Write Log File Info", LogLevel.Debug); //日志

                String appBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                String libDir = Path.Combine(appBase, "Lib");
                String MTCommonAgentDir = Path.Combine(appBase, "Components");

                DirectoryInfo ditop = new DirectoryInfo(appBase);
                FileInfo[] fitopdll = ditop.GetFiles("*.dll", SearchOption.TopDirectoryOnly);
                FileInfo[] fitopexe = ditop.GetFiles("*.exe", SearchOption.TopDirectoryOnly);

                List<FileInfo> lstfil = new List<FileInfo>();
                lstfil.AddRange(fitopexe);
                lstfil.AddRange(fitopdll);

                //扩展组件路径
                if (Directory.Exists(libDir))
                {
                    ditop = new DirectoryInfo(libDir);
                    fitopdll = ditop.GetFiles("*.dll", SearchOption.AllDirectories);
                    fitopexe = ditop.GetFiles("*.exe", SearchOption.AllDirectories);
                    lstfil.AddRange(fitopexe);
                    lstfil.AddRange(fitopdll);
                }
                if (Directory.Exists(MTCommonAgentDir))
                {
                    ditop = new DirectoryInfo(MTCommonAgentDir);
                    fitopdll = ditop.GetFiles("*.dll", SearchOption.AllDirectories);
                    fitopexe = ditop.GetFiles("*.exe", SearchOption.AllDirectories);
                    lstfil.AddRange(fitopexe);
                    lstfil.AddRange(fitopdll);
                }

                foreach (FileInfo fil in lstfil)
                {
                    try
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(fil.FullName);

                        String version = "";
                        try
                        {
                            // Loads each file into the current domain to read its assembly
                            // version. For a non-.NET file this throws, the version stays empty,
                            // and the other fields are still logged.
                            Assembly asm = Assembly.LoadFile(fil.FullName);
                            version = asm.GetName().Version.ToString();
                        }
                        catch (Exception)
                        {
                        }

                        MTLogger.WriteLog(fil.Name + " " + info.FileVersion + " " + version + " " + info.ProductVersion + " " + info.Comments, LogLevel.Info); //日志
                    }
                    catch (Exception ex)
                    {
                        MTLogger.WriteLog("MTCommonAgent Log File Info Error = " + fil.Name, LogLevel.Error); //日志
                        MTLogger.WriteLog(ex.Message, ex, LogLevel.Error); //日志
                    }
                }
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog("MTCommonAgent Log File Info Error", LogLevel.Error); //日志
                MTLogger.WriteLog(ex.Message, ex, LogLevel.Error); //日志
            }
        }

        /// <summary>
        /// Replaces RunningTasks and both task collections, so calling Init again drops every
        /// queued and current request, and then composes the components. The collections are
        /// created first because the handlers, AddTaskList and WCFServer_OnGetTasks all dereference
        /// them.
        /// </summary>
        public void Init(String file)
        {
            this.ConfigFile = file;

            this.RunningTask = false;
            this.Running = false;
            this.RunningTasks = new Dictionary<int, string>();

            this.Used = true;

            this._CurrentWaitingTasks = new Dictionary<int, Queue<CommonAgentIOParams>>();
            this._CurrentTasks = new List<CommonAgentIOParams>();

            //安装组件
            this.LoadComponents();
        }

        /// <summary>
        /// MEF组装完成
        /// </summary>
        public void OnImportsSatisfied()
        {
            //移除重复组件
            this._ioModules = this._ioModules.Distinct(new ModuleComparer<IIOComponent>()).ToArray();
            // Reading Value in the filters below creates each component from its Lazy wrapper, so
            // every distinct module is instantiated even if it is dropped later.
            this._taskModules = this._taskModules.Distinct(new ModuleComparer<ITaskComponent>()).ToArray();

            //移除无效的组件
            this._ioModules = this._ioModules.Where(e => e.Value.IOType != "" && e.Value.ComponentID != "").ToArray();
            // A task module with TaskType -1, or any module with an empty ComponentID or, for IO
            // modules, an empty IOType, is discarded before it is initialised.
            this._taskModules = this._taskModules.Where(e => e.Value.TaskType != -1 && e.Value.ComponentID != "").ToArray();

            //用配置文件初始化组件
            Array.ForEach(this._ioModules, e =>
            {
                try
                {
                    // Each module reads the same ConfigFile; a module whose Init throws is kept
                    // for now and judged by its Used flag below.
                    e.Value.Init(this.ConfigFile);
                }
                catch (Exception)
                {
                }
            });

            Array.ForEach(this._taskModules, e =>
            {
                try
                {
                    e.Value.Init(this.ConfigFile);
                }
                catch (Exception)
                {
                }
            });

            //移除不使用的组件
            this._ioModules = this._ioModules.Where(e => e.Value.Used == true).ToArray();
            // Used is read after Init, so only modules whose Init left Used true are kept.
            // AddTaskList later accepts only the task types these remaining modules report.
            this._taskModules = this._taskModules.Where(e => e.Value.Used == true).ToArray();
        }
        #endregion
    }
}
