/*
 * Data contract reporting a task's progress and outcome: identity, type, status, counts of total,
 * succeeded and failed items, error details and event time.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRONOR.Common.AgentParams
{
    /// <summary>
    /// 任务执行参数
    /// </summary>
    [DataContract]
    public class CommonAgentTaskParams
    {
        [DataMember]
        public String TaskID { get; set; }

        [DataMember]
        public Int32 TaskType { get; set; }

        [DataMember]
        public TaskStatusEnum TaskStatus { get; set; }

        /// <summary>
        /// The three counts are plain integers filled in by the sender; nothing in this class
        /// checks them against each other.
        /// </summary>
        [DataMember]
        public Int32 Total { get; set; }

        [DataMember]
        public Int32 Succeed { get; set; }

        [DataMember]
        public Int32 Failed { get; set; }

        /// <summary>
        /// Left unset, this reads as ERROR because that is the zero value of ErrorCodeEnum.
        /// </summary>
        [DataMember]
        public ErrorCodeEnum ErrorCode { get; set; }

        [DataMember]
        public String ErrorMessage { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }
    }
}
