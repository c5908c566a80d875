// Example: lists a shared cloud-drive folder and prints each file's direct download link.
// Usage: mono Example.exe FOLDER_SHARE_URL [FILE_NAME ...]
using System;
using System.Linq;

static class Program
{
    static void Main(string[] args)
    {
        var helper = new LzYunSourceHelper(args[0]) { Host = new Uri(args[0]).GetLeftPart(UriPartial.Authority) };
        helper.Build_Dic_Name_ShareUrl().Wait();
        Console.WriteLine(helper.IsEnable ? "listing worked" : "listing failed");
        helper.Build_Dic_Name_RealUrl(args.Length > 1 ? args.Skip(1).ToList() : null);
    }
}
