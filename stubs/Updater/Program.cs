// Stand-in for the maker's updater (MassPlannerNew.Updater.exe): asks the server stand-in for a
// newer version, installs it if there is one, then starts the main program unless it is running.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MassPlanner.DTO.Services;

namespace MassPlanner.Updater
{
    public static class Program
    {
        private const string MainProcessName = "MassPlannerNew";

        /// <summary>
        /// Runs once and ends; the Control Center starts it after repeated failed starts or from
        /// its Update button.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var mainExe = Path.Combine(folder, MainProcessName + ".exe");
            try
            {
                IUpdaterService updater = new UpdaterService();
                var latest = updater.GetLatestVersion();
                var installed = File.Exists(mainExe) ? AssemblyName.GetAssemblyName(mainExe).Version : null;
                if (!string.IsNullOrEmpty(latest) && (installed == null || installed < new Version(latest)))
                {
                    updater.UpdateToLatestVersion();
                }
                else
                {
                    CampaignServices.LogMessage("Updater: no newer version than " + installed);
                }

                if (!Process.GetProcessesByName(MainProcessName).Any())
                {
                    Process.Start(new ProcessStartInfo(mainExe) { WorkingDirectory = folder });
                }
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "Updater");
            }
        }
    }
}
