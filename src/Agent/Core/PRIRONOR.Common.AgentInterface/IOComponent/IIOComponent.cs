/*
 * Extends the base component contract with a string naming the input/output kind.
 */
using System;

namespace PRIRONOR.Common.AgentInterface.IOComponent
{
    /// <summary>
    /// 输入输出组件
    /// </summary>
    public interface IIOComponent : IBaseComponent
    {
        String IOType { get; }
    }
}
