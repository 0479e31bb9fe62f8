/*
 * Updater settings read from and written to UpdateConfig.xml; the initializers are the defaults
 * used when no file exists.
 */
using System;

namespace AutoUpdate.Models
{
    public class UpdateConfig
    {
        public String URL_Update { get; set; } = "https://www.vendor-updates.example/updates/elif20/";
        public String Process_ToKill { get; set; } = "Elif 2.0";
        public String Process_ToStart_AfterUpdate { get; set; } = "Elif 2.0.exe";
    }
}
