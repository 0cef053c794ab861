using System;

namespace MTStdDataExchange.Entity
{
    /// <summary>
    /// 任务文件：每项一个数据文件
    /// </summary>
    public class MT_TASK_ALL
    {
        /// <summary>
        /// The tests write this as &lt;MT_TASK_ALL&gt;&lt;Items&gt;&lt;MTStdTask&gt; elements.
        /// </summary>
        public MTStdTask[] Items { get; set; }
    }

    public class MTStdTask
    {
        /// <summary>
        /// 数据文件名（不含 .xml），与任务文件同目录
        /// </summary>
        public String DataFile { get; set; }
    }
}
