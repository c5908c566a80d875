/*
 * Runs the SUpdate.exe launcher under mono in a fresh folder, with Config.json pointing it at a
 * local listener that serves files from a second temporary folder. The served update_c.xml offers
 * version 99.0 and one file, new.txt. The tests check that the download arrived and that the
 * client script left its marker file. They also check that the process exits even when the client
 * path does not exist.
 */
using Newtonsoft.Json;
using SUpdate;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

public class UpdateLauncherTests
{
    static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    // Starts the launcher in a new current folder, against an update server that offers version 99.0.
    static string Launch(string sunHousePath)
    {
        string server = NewFolder(), client = NewFolder();
        File.WriteAllText(Path.Combine(server, "update_c.xml"), "<update version=\"99.0\"><file>new.txt</file></update>");
        File.WriteAllText(Path.Combine(server, "new.txt"), "new");
        File.WriteAllText(Path.Combine(client, "Config.json"), JsonConvert.SerializeObject(new Config { ServerUrl = "http://127.0.0.1:18080", SunHousePath = sunHousePath }));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:18080/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    // Maps the request path straight onto the server folder, for example
                    // /update_c.xml; any exception, including the one from closing the listener,
                    // ends the loop.
                    var bytes = File.ReadAllBytes(server + context.Request.Url.AbsolutePath);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
        // The working directory is the client folder, where Config.json sits and where downloads
        // land.
        var launcher = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "SUpdate.exe")) { WorkingDirectory = client, UseShellExecute = false });
        Assert.True(launcher.WaitForExit(30000), "the window did not close");
        listener.Close();
        return client;
    }

    [Fact]
    public void NewerVersionIsDownloadedThenClientStarted()
    {
        var client = Launch(Path.Combine(AppContext.BaseDirectory, "SunHouse.sh"));
        Assert.Equal("new", File.ReadAllText(Path.Combine(client, "new.txt")));
        var started = Path.Combine(client, "client-started.txt");
        // Polls up to 100 × 100 ms, about 10 s, since the client may start after the launcher
        // exits.
        for (int i = 0; i < 100 && !File.Exists(started); i++)
            Thread.Sleep(100);
        Assert.True(File.Exists(started), "the client was not started");
    }

    [Fact]
    public void MissingClientStillClosesWindow()
    {
        var client = Launch("missing.sh");
        // Launch has already asserted that the window closed; here no marker file may appear.
        Assert.False(File.Exists(Path.Combine(client, "client-started.txt")));
    }
}
