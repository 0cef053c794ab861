/*
 * Data contract for run-time notices: text lines, an error code and message, and a time stamp;
 * ErrorCode defaults to ERROR, the enum's zero value, when it is not set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRONOR.Common.AgentParams
{
    /// <summary>
    /// 运行参数
    /// </summary>
    [DataContract]
    public class CommonAgentRunParams
    {
        [DataMember]
        public List<String> EventInfo { get; set; }

        [DataMember]
        public ErrorCodeEnum ErrorCode { get; set; }

        [DataMember]
        public String ErrorMessage { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }
    }
}
