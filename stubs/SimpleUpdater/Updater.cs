// Stand-in for FSLib.App.SimpleUpdater, which NuGet does not serve: only the members that the
// update launcher calls. It reads SERVER/INFOFILE, of this stand-in's own form:
//     <update version="1.0.1"><file>name</file>...</update>
// When that version is newer than the program's own, it downloads each file from the same server
// folder into the current folder and raises UpdateFinished; else it raises NoUpdatesFound.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FSLib.App.SimpleUpdater
{
    public class Updater
    {
        public static Updater Instance { get; } = new Updater();
        public event EventHandler UpdateFinished;
        public event EventHandler NoUpdatesFound;

        public static void CheckUpdateSimple(string serverUrl, string infoFileName)
        {
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            var folder = Environment.CurrentDirectory;
            Task.Run(() =>
            {
                using (var web = new WebClient())
                {
                    var info = XElement.Parse(web.DownloadString(serverUrl + "/" + infoFileName));
                    var newer = new Version((string)info.Attribute("version")) > typeof(Updater).Assembly.GetName().Version;
                    if (newer)
                        foreach (var file in info.Elements("file"))
                            web.DownloadFile(serverUrl + "/" + file.Value, Path.Combine(folder, file.Value));
                    context.Post(_ => (newer ? Instance.UpdateFinished : Instance.NoUpdatesFound)?.Invoke(Instance, EventArgs.Empty), null);
                }
            });
        }
    }
}
