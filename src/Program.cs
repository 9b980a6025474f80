/*
 * Installs a USB driver by running a bundled installer unless a same-or-newer version is already
 * present, and returns 0 on success or skip and -1 on failure. Main passes the installer name and
 * target version to InstallDriver, which first asks IsDriverInstalled. That check queries WMI for
 * a system driver named FTDIBUS and, if one exists, compares the product versions of driver files
 * at fixed paths. The installer runs and is waited on only when that check fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

using NLog;

namespace QUALARA.Tools.USB.Setup
{
    internal static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static int Main()
        {
            // The returned value becomes the process exit code: 0 means installed or already
            // present, and -1 means the installer failed or threw.
            return InstallDriver("install.exe", new Version(2, 70, 10));
        }

        private static int InstallDriver(string exe, Version driverVersionToInstall)
        {
            Logger.Info($"Starting driver installation version {driverVersionToInstall}");
            if (IsDriverInstalled(driverVersionToInstall))
            {
                Logger.Info($"Already installed driver version {driverVersionToInstall} or greater");
                return 0;
            }

            Logger.Info($"Installing driver version {driverVersionToInstall}");

            // Start failures, such as a missing executable, are logged and reported as -1 rather
            // than thrown.
            try
            {
                if (!RunExecutable(exe))
                {
                    return -1;
                }

                Logger.Info($"Installed driver version {driverVersionToInstall}");

                return 0;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error installing driver version {driverVersionToInstall}: {ex.Message}");
                return -1;
            }
        }

        private static bool RunExecutable(string exe)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = exe,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            // Blocks without a timeout until the installer exits, so that ExitCode can be read
            // next.
            process.WaitForExit();

            Logger.Info($"Driver installation exit code: {process.ExitCode}");

            return process.ExitCode == 0;
        }

        private static bool IsDriverInstalled(Version driverVersionToInstall)
        {
            Logger.Info($"Checking for driver version {driverVersionToInstall}");

            using (var searcher = new ManagementObjectSearcher(
                new SelectQuery(
                    "Win32_SystemDriver",
                    "Name = 'FTDIBUS'")))
            using (var drivers = searcher.Get())
            {
                // With no FTDIBUS entry registered, the file checks are skipped and installation
                // goes ahead even if driver files exist.
                if (drivers.Count == 0)
                {
                    return false;
                }
            }

            // The first path holding a version at least the target ends the search, and a missing
            // file counts as not installed.
            return IsCurrentDriverSameOrNewer(@"C:\Program Files (x86)\BYKUsbComDriver\USBBulk\USBBulkx64.sys", driverVersionToInstall) ||
                   IsCurrentDriverSameOrNewer(@"C:\Program Files\LORVENEXUsbComDriver\USBBulk\USBBulkx64.sys", driverVersionToInstall) ||
                   IsCurrentDriverSameOrNewer(@"C:\Program Files\LORVENEXUsbComDriver\USBBulk\USBBulk.sys", driverVersionToInstall);
        }

        private static bool IsCurrentDriverSameOrNewer(string filePath, Version driverVersionToInstall)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            var file = FileVersionInfo.GetVersionInfo(filePath);
            var currentDriverVersion = new Version(file.ProductMajorPart, file.ProductMinorPart, file.ProductBuildPart);
            Logger.Info($"Found driver version {currentDriverVersion}");
            return currentDriverVersion >= driverVersionToInstall;
        }
    }
}
