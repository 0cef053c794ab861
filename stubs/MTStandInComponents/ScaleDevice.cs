// Stand-in for the weighing device that the test component drives; no device is attached here.
// A command succeeds when its data file (<MTDataGuid>.xml) stands beside the task, else it fails.
using System;
using System.IO;
using MTStdDataExchange.Entity;

namespace MTStandInComponents
{
    public class ScaleDevice
    {
        public Boolean Run(String taskDir, MTStdCommand command)
        {
            return File.Exists(Path.Combine(taskDir, command.MTDataGuid + ".xml"));
        }
    }
}
