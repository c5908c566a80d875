/*
 * Holds the settings read from Config.json: the update server address and the launched program's
 * relative path.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
namespace SUpdate
{
    public class Config
    {
        /// <summary>
        /// 服务器地址，例如http://localhost（末尾不要斜杠）
        /// </summary>
        public string ServerUrl;
        /// <summary>
        /// 阳光之家路径，相对于客户端程序路径
        /// </summary>
        public string SunHousePath;
    }
}
