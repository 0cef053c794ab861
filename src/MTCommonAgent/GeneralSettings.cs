/*
 * Declares the GeneralSettings element of the MTCommonAgent configuration section with three
 * configurable properties. The constructor sets their defaults: seven temp-file days, backup
 * turned on, and a Backup/TempFile folder under the application base directory.
 */
using System;
using PRIRONOR.Framework.Configuration;
using System.IO;

namespace PRIRONOR.Common.AgentService
{
    [ConfigSectionName("MTCommonAgent")]
    [ConfigElementName("GeneralSettings")]
    public sealed class GeneralSettings : AbstractConfigElement
    {
        public GeneralSettings()
        {
            TempFileDays = 7;
            AutoBackup = true;
            BackupDir = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Backup", "TempFile"); 
        }

        [ConfigProperty]
        public int TempFileDays { get; set; }

        [ConfigProperty]
        public bool AutoBackup { get; set; }

        [ConfigProperty]
        public string BackupDir { get; set; }
    }
}
