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
            var config = System.IO.Path.Combine(Environment.CurrentDirectory, "Config.json");
            var c = JsonConvert.DeserializeObject<Config>(System.IO.File.ReadAllText(config));
            //检查更新
            Updater.CheckUpdateSimple(c.ServerUrl, "update_c.xml");
            EventHandler handler = (sender1, evt1) =>
            {
                //调起阳光之家
                var sunHousePath = System.IO.Path.Combine(Environment.CurrentDirectory, c.SunHousePath);
                var arg = "";
                Call(sunHousePath,arg);
                Close();
            };
            Updater.Instance.UpdateFinished += handler;
            Updater.Instance.NoUpdatesFound += handler;
        }
        void Call(string fileName,string arg)
        {
            try
            {
                string name = fileName;//程序名
                string ar = arg;//参数
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = name;
                info.Arguments = ar;
                info.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(info);
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
