using System;

namespace PRIRONOR.Common.AgentInterface
{
    /// <summary>
    /// 组件
    /// </summary>
    public interface IBaseComponent
    {
        /// <summary>
        /// 是否已使用
        /// </summary>
        Boolean Used { get; }

        /// <summary>
        /// 组件ID
        /// </summary>
        String ComponentID { get; }

        /// <summary>
        /// 用配置文件初始化
        /// </summary>
        void Init(String file);

        /// <summary>
        /// Returns whether the component started; MTCommonAgentService.OnStart discards this
        /// result.
        /// </summary>
        Boolean Start();

        Boolean Stop();
    }
}
