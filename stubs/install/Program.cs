// Plain stand-in for the USB driver package's installer, which installs a Windows kernel driver
// and cannot run here. It leaves what the real installer leaves for Setup to find: the FTDIBUS
// system driver registered with the WMI stand-in, and a driver file carrying this file's version.
using System.IO;
using System.Reflection;

namespace Install
{
    internal static class Program
    {
        private static int Main()
        {
            File.AppendAllText("Win32_SystemDriver.txt", "FTDIBUS\n");
            File.Copy(Assembly.GetExecutingAssembly().Location, @"C:\Program Files (x86)\BYKUsbComDriver\USBBulk\USBBulkx64.sys", true);
            return 0;
        }
    }
}
