using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using VALVANIA.EC.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the main window as Program.Main does, with the engine file that EC_ENGINE_FILE names and the
/// update server stand-in behind http_proxy, and pumps the window's messages while a test waits.
/// </summary>
static class Ui
{
    /// <summary>A port free at the start: other runs on the same host may hold any fixed one.</summary>
    public static readonly int Port = FreePort();

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static Ui()
    {
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
    }

    public static ExpressCacheApp Start(bool show = true, string engine = "TotalReadSize=1000000000\nTotalCacheReadSize=900000000\nOEMName=Example OEM\nCacheDevice=SSD 0")
    {
        string folder = NewFolder();
        Engine(folder, engine);
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        ExpressCacheApp app = new ExpressCacheApp(folder);
        if (show)
            app.Show();
        Application.DoEvents();
        return app;
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "ec-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static void Engine(string folder, string engine)
    {
        string file = Path.Combine(folder, "engine.txt");
        File.WriteAllText(file, engine ?? "");
        Environment.SetEnvironmentVariable("EC_ENGINE_FILE", engine == null ? null : file);
    }

    /// <summary>The setup stand-in, compiled once for all the tests.</summary>
    private static readonly Lazy<byte[]> SetupStandIn = new Lazy<byte[]>(() =>
    {
        string exe = Path.Combine(NewFolder(), "ExpressCacheSetup.exe");
        Process.Start("mcs", "-out:" + exe + " " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.cs")).WaitForExit();
        return File.ReadAllBytes(exe);
    });

    /// <summary>Serves an update list of the given versions, and the setup stand-in (or the bytes given).</summary>
    public static UpdateServer Serve(string version, string engineVersion = "1.0.0.0", string listFolder = "Config", byte[] setup = null)
    {
        string folder = NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "cache", listFolder));
        File.WriteAllText(Path.Combine(folder, "cache", listFolder, "ExpressCacheLista.xml"),
            "<lista><Application_Installer><version>" + version + "</version><engine_version>" + engineVersion
            + "</engine_version><url>http://updates.example/cache/ExpressCacheSetup.exe</url></Application_Installer></lista>");
        File.WriteAllBytes(Path.Combine(folder, "cache", "ExpressCacheSetup.exe"), setup ?? SetupStandIn.Value);
        return new UpdateServer(folder, Port);
    }

    public static void Click(ExpressCacheApp app, string scriptFunction)
    {
        app.webBrowser1.Document.InvokeScript(scriptFunction);
    }

    public static string Inner(ExpressCacheApp app, string id)
    {
        return app.webBrowser1.Document.GetElementById(id).InnerHtml;
    }

    public static bool Visible(ExpressCacheApp app, string id)
    {
        return app.webBrowser1.Document.GetElementById(id).Style.Display != "none";
    }

    public static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    public static void WaitFor(Func<bool> done, int milliseconds = 15000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Sets a registry value, and takes away on Dispose what it added below the root's Software key, which
    /// Windows always has: Mono keeps a deleted top-level key in memory and writes it back.
    /// </summary>
    public static IDisposable Registry(RegistryKey root, string path, string name, object value)
    {
        string created = null;
        string[] parts = path.Split('\\');
        for (int i = 2; i <= parts.Length && created == null; i++)
            if (root.OpenSubKey(String.Join("\\", parts, 0, i)) == null)
                created = String.Join("\\", parts, 0, i);
        using (RegistryKey key = root.CreateSubKey(path))
            if (name != null)
                key.SetValue(name, value);
        return new Undo(() =>
        {
            if (created != null)
                root.DeleteSubKeyTree(created);
            else if (name != null)
                using (RegistryKey key = root.OpenSubKey(path, true))
                    key.DeleteValue(name);
        });
    }

    private sealed class Undo : IDisposable
    {
        private readonly Action undo;
        public Undo(Action undo) { this.undo = undo; }
        public void Dispose() { undo(); }
    }
}
