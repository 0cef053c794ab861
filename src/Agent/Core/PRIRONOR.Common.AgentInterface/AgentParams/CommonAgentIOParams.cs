/*
 * Data contract for a task handed over by an input/output component: its identity, integer type,
 * status, input and output file paths, and event time; only members marked DataMember are
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRONOR.Common.AgentParams
{
    /// <summary>
    /// 输入输出组件提交的任务
    /// </summary>
    [DataContract]
    public class CommonAgentIOParams
    {
        [DataMember]
        public String TaskID { get; set; }

        [DataMember]
        public Int32 TaskType { get; set; }

        [DataMember]
        public TaskStatusEnum TaskStatus { get; set; }

        [DataMember]
        public String InputFilePath { get; set; }

        [DataMember]
        public String OutputFilePath { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }
    }
}
