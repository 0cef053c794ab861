using System;

namespace PRIRONOR.Framework.Configuration
{
    /// <summary>
    /// 配置属性，对应 Setting[@name=属性名]/value
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigPropertyAttribute : Attribute
    {
    }
}
