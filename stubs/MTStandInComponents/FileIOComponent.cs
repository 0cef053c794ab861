// Stand-in for the agent's file input/output component, a plug-in of its own in the full system.
// It hands in each task folder laid as InputDir/<TaskType>/<TaskID>/Task.xml, and when the agent
// asks for a task's output it copies that folder to OutputDir/<TaskType>/<TaskID>/.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using PRIRONOR.Common.AgentInterface;
using PRIRONOR.Common.AgentInterface.IOComponent;
using PRIRONOR.Common.AgentParams;
using PRIRONOR.Framework.Configuration;

namespace MTStandInComponents
{
    [ConfigSectionName("MTCommonAgent")]
    [ConfigElementName("FileIOComponent")]
    public sealed class FileIOSettings : AbstractConfigElement
    {
        public FileIOSettings()
        {
            InputDir = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Input");
            OutputDir = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Output");
        }

        [ConfigProperty]
        public String InputDir { get; set; }

        [ConfigProperty]
        public String OutputDir { get; set; }
    }

    [Export(typeof(IIOComponent))]
    [ExportMetadata("ModuleID", "B6E1BFBD-88D2-4D38-993F-268D82E68D2F")]
    [ExportMetadata("ModuleType", "FILE")]
    public class FileIOComponent : IIOComponent
    {
        private FileIOSettings _settings;
        private ManualResetEvent _stopped = new ManualResetEvent(true);
        private HashSet<String> _taskDirs = new HashSet<String>();

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        public String IOType { get { return "FILE"; } }

        public String ComponentID { get { return "B6E1BFBD-88D2-4D38-993F-268D82E68D2F"; } }

        public Boolean Used { get; private set; }

        public void Init(String file)
        {
            this._settings = ConfigManager.ReadConfig<FileIOSettings>(file);
            this.EventAggregator.GetEvent<OutputTaskEvent>().Subscribe(this.OutputTask);
            this.Used = true;
        }

        public Boolean Start()
        {
            Directory.CreateDirectory(this._settings.InputDir);
            this._stopped.Reset();
            new Thread(this.PollInput) { IsBackground = true }.Start();
            return true;
        }

        public Boolean Stop()
        {
            this._stopped.Set();
            return true;
        }

        /// <summary>
        /// 每个新任务目录提交一次
        /// </summary>
        private void PollInput()
        {
            do
            {
                try
                {
                    foreach (String typeDir in Directory.GetDirectories(this._settings.InputDir))
                    {
                        Int32 taskType;
                        if (!Int32.TryParse(Path.GetFileName(typeDir), out taskType))
                        {
                            continue;
                        }
                        foreach (String taskDir in Directory.GetDirectories(typeDir))
                        {
                            String taskFile = Path.Combine(taskDir, "Task.xml");
                            if (File.Exists(taskFile) && this._taskDirs.Add(taskDir))
                            {
                                String taskID = Path.GetFileName(taskDir);
                                this.EventAggregator.GetEvent<TaskWaitingEvent>().Publish(this, new CommonAgentIOParams
                                {
                                    TaskID = taskID,
                                    TaskType = taskType,
                                    TaskStatus = TaskStatusEnum.WAITING,
                                    InputFilePath = taskFile,
                                    OutputFilePath = Path.Combine(this._settings.OutputDir, taskType.ToString(), taskID, "Task.xml"),
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.EventAggregator.GetEvent<ErrorEvent>().Publish(this, new CommonAgentRunParams { ErrorCode = ErrorCodeEnum.ERROR, ErrorMessage = ex.Message });
                }
            } while (!this._stopped.WaitOne(200));
        }

        /// <summary>
        /// 输出任务：复制任务目录（含结果文件）到输出目录，然后以参数副本通知完成（e 仍在异步广播中）
        /// </summary>
        private void OutputTask(Object sender, CommonAgentTaskParams e)
        {
            String inputDir = Path.Combine(this._settings.InputDir, e.TaskType.ToString(), e.TaskID);
            if (!Directory.Exists(inputDir))
            {
                return;
            }
            String outputDir = Path.Combine(this._settings.OutputDir, e.TaskType.ToString(), e.TaskID);
            Directory.CreateDirectory(outputDir);
            foreach (String file in Directory.GetFiles(inputDir))
            {
                File.Copy(file, Path.Combine(outputDir, Path.GetFileName(file)), true);
            }
            this.EventAggregator.GetEvent<CompleteTaskEvent>().Publish(this, new CommonAgentTaskParams
            {
                TaskID = e.TaskID,
                TaskType = e.TaskType,
                TaskStatus = e.TaskStatus,
                Total = e.Total,
                Succeed = e.Succeed,
                Failed = e.Failed,
            });
        }
    }
}
