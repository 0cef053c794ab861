/*
 * Marks a settings class with the name of the configuration section it is read from. The name is
 * set once, by the constructor.
 */
using System;

namespace PRIRONOR.Framework.Configuration
{
    /// <summary>
    /// 配置节名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigSectionNameAttribute : Attribute
    {
        public ConfigSectionNameAttribute(String name)
        {
            this.Name = name;
        }

        public String Name { get; private set; }
    }
}
