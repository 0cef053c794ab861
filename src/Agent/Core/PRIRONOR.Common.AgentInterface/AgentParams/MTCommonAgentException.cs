/*
 * Exception type that carries an ErrorCodeEnum beside its message, so a catcher can branch on the
 * code.
 */
using System;

namespace PRIRONOR.Common.AgentParams
{
    /// <summary>
    /// 计量测试异常
    /// </summary>
    public class MTCommonAgentException : Exception
    {
        public MTCommonAgentException(String message, ErrorCodeEnum errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public MTCommonAgentException(String message, ErrorCodeEnum errorCode, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Set only by the constructors; the private setter keeps it fixed after construction.
        /// </summary>
        public ErrorCodeEnum ErrorCode { get; private set; }
    }
}
