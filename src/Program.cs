/*
 * Looks in a fixed plugin folder under the machine-wide application data directory for a shortcut
 * and a library, and opens the shortcut only when both files exist and the library's trust status
 * is TRUSTED. Main runs this work on a thread-pool task and blocks until it ends. Each step logs
 * through Trace, and errors are caught and logged instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Evritra.CertificateValidation;

namespace ToolbarPinIcon;

internal class Program
{
    private static void Main(string[] args)
    {
        // Wait keeps Main, and so the process, alive until the task finishes.
        Task.Run(() =>
        {
            try
            {
                PinIconToTaskbar();
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("BGXX PinIconToTaskbar main function error: {0}", e.Message));
            }
        }).Wait();
    }

    private static void PinIconToTaskbar()
    {
        try
        {
            Trace.WriteLine("BGXX PinIconToTaskbar #1");
            string commonApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ?? @"C:\ProgramData";
            string currentBatteryGaugePackageFolderPath = commonApplicationDataFolderPath + @"\Lenovo\ImController\Plugins\EvritraBatteryGaugePackage";
            // The folder follows the bitness of the OS, not of the process, so a 32-bit process on
            // 64-bit Windows still uses the x64 folder.
            if (Environment.Is64BitOperatingSystem)
                currentBatteryGaugePackageFolderPath += @"\x64\";
            else
                currentBatteryGaugePackageFolderPath += @"\x86\";

            string linkIconPath = currentBatteryGaugePackageFolderPath + @"ShowBatteryGauge.lnk";
            string lbgDllPath = currentBatteryGaugePackageFolderPath + @"EvritraBatteryGaugePackage.dll";

            if (File.Exists(linkIconPath) && File.Exists(lbgDllPath) )
            {
                // If the library is not trusted, the shortcut is not opened and nothing is logged
                // here; IsFileTrusted logs its own result.
                if ( IsFileTrusted(lbgDllPath) )
                    Process.Start(linkIconPath);
            }
            else
            {
                Trace.WriteLine("BGXX PinIconToTaskbar #2 err: file not exist or not signed");
            }
        }
        catch ( Exception e )
        {
            Trace.WriteLine(String.Format("BGXX PinIconToTaskbar #3 err: {0}", e.Message));
        }
    }
    private static bool IsFileTrusted(string filePath)
    {
        // Starts as false, so any exception from the validator counts as untrusted.
        bool retVal = false;
        try
        {
            TrustStatus trustStatus = FileValidator.GetTrustStatus(filePath);
            Trace.WriteLine(String.Format("BGXX IsFileTrusted #1 {0}", trustStatus));
            if (trustStatus == TrustStatus.TRUSTED)
                retVal = true;
        }
        catch (Exception e)
        {
            Trace.WriteLine(String.Format("BGXX IsFileTrusted #2 {0}", e.Message));
        }
        Trace.WriteLine(String.Format("BGXX IsFileTrusted #3 result: {0}", retVal));
        return retVal;
    }
}
