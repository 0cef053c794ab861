// Stand-in for the agent's test component, a plug-in of its own in the full system.
// It runs every command of every device of every data file of a task on the ScaleDevice stand-in,
// writes <DataFile>_result.xml beside each data file and reports the counts.
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml.Linq;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.Entity;
using PRIRONOR.Common.AgentInterface;
using PRIRONOR.Common.AgentInterface.TaskComponent;
using PRIRONOR.Common.AgentParams;
using PRIRONOR.Framework.Configuration;

namespace MTStandInComponents
{
    [ConfigSectionName("MTCommonAgent")]
    [ConfigElementName("ScaleTestComponent")]
    public sealed class ScaleTestSettings : AbstractConfigElement
    {
        public ScaleTestSettings()
        {
            TaskType = 1;
        }

        [ConfigProperty]
        public Int32 TaskType { get; set; }
    }

    [Export(typeof(ITaskComponent))]
    [ExportMetadata("ModuleID", "B73539C3-633F-44D0-8A63-4DC6EB1EC547")]
    [ExportMetadata("ModuleType", "SCALE")]
    public class ScaleTestComponent : ITaskComponent
    {
        private ScaleTestSettings _settings = new ScaleTestSettings();
        private ScaleDevice _device = new ScaleDevice();

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        public Int32 TaskType { get { return this._settings.TaskType; } }

        public String ComponentID { get { return "B73539C3-633F-44D0-8A63-4DC6EB1EC547"; } }

        public Boolean Used { get; private set; }

        public void Init(String file)
        {
            this._settings = ConfigManager.ReadConfig<ScaleTestSettings>(file);
            this.Used = true;
        }

        public Boolean Start()
        {
            return true;
        }

        public Boolean Stop()
        {
            return true;
        }

        public void ExecuteTask(CommonAgentIOParams e)
        {
            Int32 total = 0, succeed = 0, failed = 0;
            Func<TaskStatusEnum, CommonAgentTaskParams> state = status => new CommonAgentTaskParams
            {
                TaskID = e.TaskID,
                TaskType = e.TaskType,
                TaskStatus = status,
                Total = total,
                Succeed = succeed,
                Failed = failed,
            };
            this.EventAggregator.GetEvent<StartTaskEvent>().Publish(this, state(TaskStatusEnum.EXECUTING));
            try
            {
                String taskDir = Path.GetDirectoryName(e.InputFilePath);
                foreach (MTStdTask data in MTCommonDataInput.TaskInput(e.InputFilePath).Items)
                {
                    XElement result = new XElement("Result");
                    foreach (MTStdScaleInfo scale in MTCommonDataInput.ScaleInfoInput(Path.Combine(taskDir, data.DataFile + ".xml")).Items)
                    {
                        foreach (MTStdCommand command in MTCommonDataInput.CommandInput(Path.Combine(taskDir, scale.DeviceID + ".xml")).Items)
                        {
                            Boolean ok = this._device.Run(taskDir, command);
                            total++;
                            if (ok) succeed++; else failed++;
                            result.Add(new XElement("Command", new XAttribute("DeviceID", scale.DeviceID), new XAttribute("MTDataGuid", command.MTDataGuid), new XAttribute("Succeed", ok)));
                        }
                    }
                    result.Save(Path.Combine(taskDir, data.DataFile + "_result.xml"));
                    this.EventAggregator.GetEvent<ExecutingTaskEvent>().Publish(this, state(TaskStatusEnum.EXECUTING));
                }
            }
            catch (Exception ex)
            {
                CommonAgentTaskParams error = state(TaskStatusEnum.ERROR);
                error.ErrorCode = ErrorCodeEnum.ERROR;
                error.ErrorMessage = ex.Message;
                this.EventAggregator.GetEvent<ErrorTaskEvent>().Publish(this, error);
                return;
            }
            this.EventAggregator.GetEvent<CompleteTaskEvent>().Publish(this, state(TaskStatusEnum.COMPLETED));
        }
    }
}
