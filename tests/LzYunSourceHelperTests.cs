using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

public class LzYunSourceHelperTests : IDisposable
{
    readonly LzYunServer server;

    // A shared folder of three files, two of them named a.txt in different subfolders.
    public LzYunSourceHelperTests()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(folder, "a.txt"), "first a");
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName, "a.txt"), "second a");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "bee");
        // The port must match the Host set on each helper below.
        server = new LzYunServer(folder, 18090);
    }

    public void Dispose() => server.Stop();

    static LzYunSourceHelper Run(string folderShareUrl, List<string> fileNames)
    {
        var run = Task.Run(async () =>
        {
            var helper = new LzYunSourceHelper(folderShareUrl) { Host = "http://127.0.0.1:18090" };
            await helper.Build_Dic_Name_ShareUrl();
            helper.Build_Dic_Name_RealUrl(fileNames);
            return helper;
        });
        // Bounds the wait so that a hang fails the test rather than stalling the run.
        Assert.True(run.Wait(30000), "resolving did not return");
        return run.Result;
    }

    static string Download(string url) => new WebClient().DownloadString(url);

    [Fact]
    public void ListsFolderAndResolvesEveryNameKeepingTheFirstOfARepeatedName()
    {
        var helper = Run(server.FolderUrl, null);
        Assert.True(helper.IsEnable);
        // The stub lists files in ordinal order of full path, so the root a.txt comes before
        // sub/a.txt; only one a.txt key survives, and the next assertion checks that it holds the
        // root file's text.
        Assert.Equal(new[] { "a.txt", "b.txt" }, helper.Dic_Name_RealUrl.Keys.OrderBy(k => k));
        Assert.Equal("first a", Download(helper.Dic_Name_RealUrl["a.txt"]));
        Assert.Equal("bee", Download(helper.Dic_Name_RealUrl["b.txt"]));
    }

    [Fact]
    public void ResolvesOnlyTheNamedFilesThatAreListed()
    {
        // missing.txt is not in the listing, so only b.txt should come back.
        var helper = Run(server.FolderUrl, new List<string> { "b.txt", "missing.txt" });
        Assert.Equal("b.txt", helper.Dic_Name_RealUrl.Keys.Single());
        Assert.Equal("bee", Download(helper.Dic_Name_RealUrl["b.txt"]));
    }

    [Fact]
    public async Task ResolvingReturnsWhenLookupsFail()
    {
        var helper = new LzYunSourceHelper(server.FolderUrl) { Host = "http://127.0.0.1:18090" };
        await helper.Build_Dic_Name_ShareUrl();
        Assert.True(helper.IsEnable);
        // With the server gone, every link lookup fails; WhenAny returns the delay instead after
        // 30 s if resolving hangs.
        server.Stop();
        var resolving = Task.Run(() => helper.Build_Dic_Name_RealUrl());
        Assert.Same(resolving, await Task.WhenAny(resolving, Task.Delay(30000)));
        Assert.Empty(helper.Dic_Name_RealUrl);
    }

    [Fact]
    public void WrongFolderLinkLeavesHelperDisabledAndResolvesNothing()
    {
        // The stub answers 404 to any folder path but its own /b{fid}, so listing fails.
        var helper = Run(server.FolderUrl + "0", null);
        Assert.False(helper.IsEnable);
        Assert.Empty(helper.Dic_Name_RealUrl);
    }
}
