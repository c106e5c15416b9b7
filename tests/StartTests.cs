/*
 * Runs the program's entry point with a package DLL staged under the shared application data
 * folder, and uses a marker file to check whether the shortcut ran; the tests expect only an
 * intact signed copy to run it. The constructor writes an executable shell script under the
 * shortcut's name that touches the marker, and adds a test root to the current user's Root store;
 * Dispose undoes both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace ToolbarPinIcon.Tests;

public class StartTests : IDisposable
{
    static readonly string PackageFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Lenovo/ImController/Plugins/EvritraBatteryGaugePackage";
    static readonly string Folder = PackageFolder + (Environment.Is64BitOperatingSystem ? "/x64/" : "/x86/");
    static readonly string Marker = Path.Combine(Path.GetTempPath(), "ToolbarPinIcon.marker");
    static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data") + "/";
    readonly X509Certificate2 root = new X509Certificate2(Data + "root.cer");

    public StartTests()
    {
        Directory.CreateDirectory(Folder);
        // Deleting the marker first stops one left by an earlier run from passing a test.
        File.Delete(Marker);
        File.WriteAllText(Folder + "ShowBatteryGauge.lnk", "#!/bin/sh\ntouch '" + Marker + "'\n");
        Process.Start("chmod", "+x '" + Folder + "ShowBatteryGauge.lnk'").WaitForExit();
        using X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(root);
    }

    public void Dispose()
    {
        // Deleting the whole package folder, not just the architecture folder, removes the staged
        // DLL and script between tests.
        Directory.Delete(PackageFolder, true);
        File.Delete(Marker);
        using X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(root);
    }

    static bool StartOpensShortcut()
    {
        System.Reflection.Assembly.Load("ToolbarPinIcon").EntryPoint.Invoke(null, new object[] { new string[0] });
        // Polls for the marker for up to 3000 milliseconds, so false means the script did not run
        // in that time.
        return SpinWait.SpinUntil(() => File.Exists(Marker), 3000);
    }

    [Fact]
    public void IntactSignatureOpensShortcut()
    {
        File.Copy(Data + "EvritraBatteryGaugePackage.dll", Folder + "EvritraBatteryGaugePackage.dll");
        Assert.True(StartOpensShortcut());
    }

    [Fact]
    public void TamperedCopyDoesNotOpenShortcut()
    {
        byte[] dll = File.ReadAllBytes(Data + "EvritraBatteryGaugePackage.dll");
        dll[0x300] ^= 0xFF; // a byte of the signed code, not of the signature
        File.WriteAllBytes(Folder + "EvritraBatteryGaugePackage.dll", dll);
        Assert.False(StartOpensShortcut());
    }

    [Fact]
    public void MissingDllDoesNotOpenShortcut()
    {
        Assert.False(StartOpensShortcut());
    }
}
