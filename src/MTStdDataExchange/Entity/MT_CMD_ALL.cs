using System;

namespace MTStdDataExchange.Entity
{
    /// <summary>
    /// 设备命令文件：每项一条命令
    /// </summary>
    public class MT_CMD_ALL
    {
        /// <summary>
        /// The tests write this as &lt;MT_CMD_ALL&gt;&lt;Items&gt;&lt;MTStdCommand&gt; elements.
        /// </summary>
        public MTStdCommand[] Items { get; set; }
    }

    public class MTStdCommand
    {
        /// <summary>
        /// 命令数据文件为 MTDataGuid.xml
        /// </summary>
        public String MTDataGuid { get; set; }
    }
}
