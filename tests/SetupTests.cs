using System.Diagnostics;
using System.IO;

using Xunit;

namespace QUALARA.Tools.USB.Setup.Tests
{
    // Runs the built Setup.exe as a user would, in a fresh working directory.
    public class SetupTests
    {
        private static readonly string Bin = System.AppDomain.CurrentDomain.BaseDirectory;

        private readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // The exit code is read as a byte, since -1 arrives as 255 on Linux.
        private (int, string) Run()
        {
            var process = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "Setup.exe"))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Output is read to the end before waiting, so a full pipe buffer cannot stall the
            // child while the test waits for it to exit.
            var log = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode & 255, log);
        }

        [Fact]
        public void FailsWhenInstallerIsMissingOrFails()
        {
            // The fresh directory has no install.exe, so Setup logs an error and exits with -1.
            var (code, log) = Run();
            Assert.Equal(255, code);
            Assert.Contains("Error installing driver version 2.70.10: ", log);

            var installer = Path.Combine(Dir, "install.exe");
            File.WriteAllText(installer, "#!/bin/sh\nexit 3\n");
            // The script must be executable for Setup to start it, and the log must echo its exit
            // code 3.
            Process.Start("chmod", $"+x \"{installer}\"").WaitForExit();
            (code, log) = Run();
            Assert.Equal(255, code);
            Assert.Contains("Driver installation exit code: 3", log);
        }

        [Fact]
        public void InstallsDriverThenSkipsInstaller()
        {
            File.Copy(Path.Combine(Bin, "install.exe"), Path.Combine(Dir, "install.exe"));
            var (code, log) = Run();
            Assert.Equal(0, code);
            Assert.Contains("Installed driver version 2.70.10", log);

            (code, log) = Run();
            Assert.Equal(0, code);
            Assert.Contains("Already installed driver version 2.70.10 or greater", log);
        }

        [Fact]
        public void InstallsOverOlderDriver()
        {
            File.Copy(Path.Combine(Bin, "install.exe"), Path.Combine(Dir, "install.exe"));
            File.WriteAllText(Path.Combine(Dir, "Win32_SystemDriver.txt"), "FTDIBUS\n");
            // Setup.exe's own file stands as the older driver file, and the log reports version
            // 1.0.0 for it before Setup installs anyway.
            File.Copy(Path.Combine(Bin, "Setup.exe"), Path.Combine(Dir, @"C:\Program Files\LORVENEXUsbComDriver\USBBulk\USBBulk.sys"));
            var (code, log) = Run();
            Assert.Equal(0, code);
            Assert.Contains("Found driver version 1.0.0", log);
            Assert.Contains("Installed driver version 2.70.10", log);
        }
    }
}
