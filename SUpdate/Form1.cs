/*
 * Reads Config.json from the current directory and starts a SimpleUpdater check against the
 * configured server. Once the update finishes or no update is found, it launches the configured
 * program and closes the form.
 */
using FSLib.App.SimpleUpdater;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace SUpdate
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            this.Icon = Properties.Resources.logo;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            //读取配置
            var configPath = System.IO.Path.Combine(Environment.CurrentDirectory, "Config.json");
            // ReadAllText throws if the file is missing, so no update check runs in that case.
            var config = JsonConvert.DeserializeObject<Config>(System.IO.File.ReadAllText(configPath));
            //检查更新
            Updater.CheckUpdateSimple(config.ServerUrl, "update_c.xml");
            // One handler serves both outcomes, so the program is launched whether or not an
            // update was applied.
            EventHandler handler = (sender1, evt1) =>
            {
                //调起阳光之家
                var sunHousePath = System.IO.Path.Combine(Environment.CurrentDirectory, config.SunHousePath);
                Call(sunHousePath, "");
                Close();
            };
            Updater.Instance.UpdateFinished += handler;
            Updater.Instance.NoUpdatesFound += handler;
        }
        void Call(string fileName,string arg)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = fileName;//程序名
                info.Arguments = arg;//参数
                info.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(info);
            }
            catch (Exception e)
            {
                // A failed launch is only written to the console; the exception is caught here, so
                // Close in the handler still runs.
                Console.Write(e.Message);
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
