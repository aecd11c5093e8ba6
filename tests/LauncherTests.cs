using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using Xunit;

public class LauncherTests
{
    static readonly Assembly launcher = Assembly.Load("Program");

    static byte[] Bundled(string name)
    {
        return (byte[])new ResourceManager("Package.Properties.Resources", launcher).GetObject(name);
    }

    // Runs the launcher as the program itself is run, with HOME (its Documents) in the given folder,
    // and returns what the program it started printed.
    static string Launch(string home)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + launcher.Location + "\"");
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["HOME"] = home;
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(start))
        {
            // a launcher that shows a message box waits for a click: kill it
            bool exited = process.WaitForExit(60000);
            if (!exited)
            {
                process.Kill();
            }
            Assert.True(exited, "the launcher did not exit");
            Assert.Equal(0, process.ExitCode);
            string output = process.StandardOutput.ReadToEnd();
            return output.Trim();
        }
    }

    [Fact]
    public void StartUnpacksTheBundledFilesAndStartsTheProgram()
    {
        string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string folder = Path.Combine(home, "AEC", "A-III");
        string launcherFolder = Path.GetDirectoryName(launcher.Location) + Path.DirectorySeparatorChar;
        string fftw3 = Path.Combine(folder, "libfftw3-3.dll");
        string exe = Path.Combine(folder, "AEC A100.exe");

        Assert.Equal(launcherFolder, Launch(home));
        Assert.Equal(Bundled("libfftw3_3"), File.ReadAllBytes(fftw3));
        Assert.Equal(Bundled("Microsoft_DirectX"), File.ReadAllBytes(Path.Combine(folder, "Microsoft.DirectX.dll")));
        Assert.Equal(Bundled("Microsoft_DirectX_DirectSound"), File.ReadAllBytes(Path.Combine(folder, "Microsoft.DirectX.DirectSound.dll")));
        Assert.Equal(Bundled("AEC_A_III"), File.ReadAllBytes(exe));

        // a file already there is kept; the program is replaced when its MD5 differs
        File.WriteAllBytes(fftw3, new byte[] { 1 });
        File.WriteAllBytes(exe, new byte[] { 1 });
        Assert.Equal(launcherFolder, Launch(home));
        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(fftw3));
        Assert.Equal(Bundled("AEC_A_III"), File.ReadAllBytes(exe));
        Directory.Delete(home, true);
    }

    [Fact]
    public void ReplacingTheRunningProgramIsRefused()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // the program is running: its mutex exists before the launcher asks for it
        using (new Mutex(false, "A-III"))
        {
            Type package = launcher.GetType("Package.Program+Package");
            string exe = (string)package.GetField("exePath").GetValue(null);
            MethodInfo releaseBinary = package.GetMethod("ReleaseBinary");
            object[] args = { null };
            File.WriteAllBytes(exe, new byte[] { 1 });
            try
            {
                Assert.False((bool)releaseBinary.Invoke(null, args));
                Assert.Equal("The program is running, please close it first!", args[0]);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                Assert.False((bool)releaseBinary.Invoke(null, args));
                Assert.Equal("AEC程序正在运行中，请先关闭！", args[0]);
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(exe));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(exe);
            }
        }
    }
}
