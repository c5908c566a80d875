// Stand-in for the cloud-drive server that LzYunSourceHelper talks to. It serves on 127.0.0.1 the
// files of one folder on disk, subfolders included, each listed by its own name, through the pages
// and posts that the helper reads, with tokens made fresh at each request.
// Usage: mono LzYunServer.exe FOLDER [PORT]   (prints the folder's share link)
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class LzYunServer
{
    readonly HttpListener listener = new HttpListener();
    // Each token handed out, as the path (or sign) that it opens, and the file it leads to.
    readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
    // The listing's form fields, as the folder page last handed them out.
    Dictionary<string, string> form = new Dictionary<string, string>();
    readonly string root, url, fid = new Random().Next(1, int.MaxValue).ToString();

    public string FolderUrl => $"{url}/b{fid}";

    public LzYunServer(string folder, int port)
    {
        root = folder;
        url = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(url + "/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                    Serve(listener.GetContext());
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    static void Main(string[] args)
    {
        Console.WriteLine(new LzYunServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8090).FolderUrl);
        Thread.Sleep(Timeout.Infinite);
    }

    static string NewToken() => Guid.NewGuid().ToString("N");

    string Token(string prefix, string file)
    {
        var token = prefix + NewToken();
        tokens[token] = file;
        return token;
    }

    void Serve(HttpListenerContext context)
    {
        var response = context.Response;
        var path = context.Request.Url.PathAndQuery;
        var posted = new StreamReader(context.Request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('='))
            .Where(p => p.Length == 2).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
        tokens.TryGetValue(path, out string file);
        string text;
        if (path == $"/b{fid}")
        {
            form = new Dictionary<string, string>
            {
                { "lx", "2" }, { "fid", fid }, { "uid", NewToken() }, { "pg", "1" },
                { "rep", "0" }, { "t", NewToken() }, { "k", NewToken() }, { "up", "1" },
            };
            text = $"<script>\nvar ib4 = '{form["t"]}';\nvar _h2 = '{form["k"]}';\n\t\tpgs ={form["pg"]};\n" +
                $"data : {{ 'lx':{form["lx"]}, 'fid':{form["fid"]}, 'uid':'{form["uid"]}', 'pg':pgs, 'rep':'{form["rep"]}', 't':ib4, 'k':_h2, 'up':{form["up"]}, }},\n</script>";
        }
        else if (path == "/filemoreajax.php")
        {
            var valid = form.All(f => posted.TryGetValue(f.Key, out string value) && value == f.Value);
            text = JsonConvert.SerializeObject(valid
                ? new
                {
                    zt = 1,
                    info = "sucess",
                    text = Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                        .Select(f => new { id = Token("/", f).Substring(1), name_all = Path.GetFileName(f), size = $"{new FileInfo(f).Length} B" }).ToArray(),
                }
                : (object)new { zt = 0, info = "wrong fields" });
        }
        else if (path == "/ajaxm.php")
        {
            var valid = posted.TryGetValue("sign", out string sign) && !sign.StartsWith("/") && tokens.TryGetValue(sign, out file)
                && posted.TryGetValue("action", out string action) && action == "downprocess";
            text = JsonConvert.SerializeObject(valid ? new { zt = 1, dom = url, url = Token("/file/", file).Substring(6), inf = 0 } : (object)new { zt = 0, inf = 0 });
        }
        else if (file == null)
        {
            response.StatusCode = 404;
            text = "not found";
        }
        else if (path.StartsWith("/fn?"))
            text = $"<script>\nvar ajaxdata = '{Token("", file)}';\n</script>";
        else if (path.StartsWith("/file/"))
        {
            response.Redirect(url + Token("/dl/", file));
            text = "";
        }
        else if (path.StartsWith("/dl/"))
            text = null;
        else
            text = $"<!--<iframe class=\"ifr2\" src=\"/fn?{NewToken()}\" frameborder=\"0\"></iframe>-->\n" +
                $"<iframe class=\"ifr2\" name=\"{NewToken()}\" src=\"{Token("/fn?", file)}\" frameborder=\"0\" scrolling=\"no\"></iframe>";
        var bytes = text == null ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(text);
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }
}
