/*
 * Turns a folder share page into a map from file names to direct download links, by scraping
 * values from the page's script and posting them to the host's form endpoints.
 * Build_Dic_Name_ShareUrl must run first: it reads the folder page, requests the file list and
 * fills the private name-to-share-page map. Build_Dic_Name_RealUrl then resolves share pages in
 * parallel through GetFileRealUrlAsync and writes the results into Dic_Name_RealUrl under a lock.
 * Both build methods clear their map first and swallow every exception, so a failed run leaves a
 * partial or empty map.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

public class LzYunSourceHelper
    {
        private string folderShareUrl;        
        
        /// <summary>
        /// Keys are file names as the list endpoint reports them; values are Host plus the file's
        /// id. Only Build_Dic_Name_ShareUrl fills it.
        /// </summary>
        private Dictionary<string, string> Dic_Name_ShareUrl = new Dictionary<string, string> { };
        /// <summary>
        /// Filled by Build_Dic_Name_RealUrl; its keys are always a subset of Dic_Name_ShareUrl's
        /// keys.
        /// </summary>
        internal Dictionary<string, string> Dic_Name_RealUrl = new Dictionary<string, string>();
        internal bool IsEnable { get; set; }
        /// <summary>
        /// Base for both endpoints and for every share-page URL built here; the folder URL itself
        /// is used exactly as given.
        /// </summary>
        internal string Host { get; set; } = "https://www.lanzoux.com";

        internal LzYunSourceHelper(string _folderShareUrl)
        {
            this.folderShareUrl = _folderShareUrl;

        }
        internal async Task Build_Dic_Name_ShareUrl()
        {
            try
            {
                this.Dic_Name_ShareUrl.Clear();
                // With UseProxy false, requests skip any system proxy.
                HttpClientHandler handler = new HttpClientHandler()
                {
                    UseProxy = false
                };
                using (HttpClient httpClient = new HttpClient(handler))
                {

                    httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/61.0.3163.79 Safari/537.36");
                    //如果服务器禁止了此访问，则会抛出异常

                    string result = await httpClient.GetStringAsync(this.folderShareUrl);
                    // The page's script sends its list request as an object literal, and these
                    // patterns pull each field's value from it. The uid and rep values are quoted
                    // there and the others are not, which is why the patterns differ. A field that
                    // is not found becomes an empty string.
                    string lx = Regex.Match(result, @"'lx'\s*:\s*(?<lx>\w+),").Groups["lx"].Value;
                    string fid = Regex.Match(result, @"'fid'\s*:\s*(?<fid>\w+),").Groups["fid"].Value;
                    string uid = Regex.Match(result, @"'uid'\s*:\s*'(?<uid>\w+)',").Groups["uid"].Value;
                    string pg = Regex.Match(result, @"'pg'\s*:\s*(?<pg>\w+),").Groups["pg"].Value;
                    string rep = Regex.Match(result, @"'rep'\s*:\s*'(?<rep>\w+)',").Groups["rep"].Value;
                    string t = Regex.Match(result, @"'t'\s*:\s*(?<t>\w+),").Groups["t"].Value;
                    string k = Regex.Match(result, @"'k'\s*:\s*(?<k>\w+),").Groups["k"].Value;
                    string up = Regex.Match(result, @"'up'\s*:\s*(?<up>\w+),").Groups["up"].Value;

                    // Here t and k still hold variable names, so this reads the quoted string
                    // assigned to that variable. For example, 't':abc followed by var abc = 'xyz';
                    // gives t = xyz.
                    t = Regex.Match(result, $@"var\s+{t}\s*=\s*'(?<t>\w+)'\s*;").Groups["t"].Value;
                    k = Regex.Match(result, $@"var\s+{k}\s*=\s*'(?<k>\w+)'\s*;").Groups["k"].Value;

                    // pg also names a variable, but its value is a run of digits assigned without
                    // var or quotes.
                    pg = Regex.Match(result, $@"\s+{pg}\s*=(?<pg>\d+);").Groups["pg"].Value;

                    FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {"lx",lx},
                        {"fid",fid},
                        {"uid",uid},
                        {"pg",pg},
                        {"rep",rep},
                        {"t",t},
                        {"k",k},
                        {"up",up},
                    }
                    );
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");//设置为表单类型
                    string fileListRequestUrl = $"{this.Host}/filemoreajax.php";

                    HttpResponseMessage responseMessage = await httpClient.PostAsync(fileListRequestUrl, content);

                    string strResult = await responseMessage.Content.ReadAsStringAsync();

                    // text holds one entry per file. If text is null or empty, the map stays empty
                    // and IsEnable is left unchanged.
                    ResultEntity resultEntity = JsonConvert.DeserializeObject<ResultEntity>(strResult);
                    if (resultEntity != null && resultEntity.text != null && resultEntity.text.Length > 0)
                    {
                        foreach (var item in resultEntity.text)
                        {
                            try
                            {
                                // Add throws on a name already in the map. The catch skips such
                                // duplicates, keeping the first share page, and throws on anything
                                // else so that IsEnable is not set.
                                this.Dic_Name_ShareUrl.Add(item.name_all, $"{this.Host}/{item.id}");
                            }
                            catch (Exception)
                            {
                                if (this.Dic_Name_ShareUrl.ContainsKey(item.name_all))
                                {
                                    continue;
                                }
                                throw new Exception("其他故障，则不能让this.IsEnable = true，抛出异常，走人！");
                            }

                        }
                        this.IsEnable = true;
                    }
                }
            }
            catch (Exception)
            {
            }

        }





        /// <summary>
        /// With fileNames null, every listed file is resolved; otherwise only names found both in
        /// fileNames and in the map. The caller is blocked until every expected lookup has ended.
        /// </summary>
        internal void Build_Dic_Name_RealUrl(List<string> fileNames = null)
        {

            try
            {
                this.Dic_Name_RealUrl.Clear();
                // Sets how many results the wait loop expects. For example, a map of 10 names and
                // fileNames holding 3 of them plus one unknown name gives 3.
                int expectedCount = this.Dic_Name_ShareUrl.Keys.Count(key => fileNames == null || fileNames.Contains(key));
                int failedCount = 0;
                Parallel.ForEach(this.Dic_Name_ShareUrl, new ParallelOptions { MaxDegreeOfParallelism = 8 }, async (item) =>
                {
                    try
                    {
                        if (fileNames == null)
                        {
                            string url = await this.GetFileRealUrlAsync(this.Dic_Name_ShareUrl[item.Key]);
                            // Several lookups can finish at once, and Dictionary does not support
                            // concurrent writes.
                            lock (this.Dic_Name_RealUrl)
                            {
                                this.Dic_Name_RealUrl.Add(item.Key, url);
                            }
                            Console.WriteLine($"{item.Key}:\n{url}\n");
                        }
                        else if (fileNames.Contains(item.Key))
                        {
                            string url = await this.GetFileRealUrlAsync(this.Dic_Name_ShareUrl[item.Key]);
                            lock (this.Dic_Name_RealUrl)
                            {
                                this.Dic_Name_RealUrl.Add(item.Key, url);
                            }
                            Console.WriteLine($"{item.Key}:\n{url}\n");
                        }
                    }
                    catch (Exception)
                    {
                        // A failed lookup is counted, so the wait below still ends; its name gets
                        // no link.
                        System.Threading.Interlocked.Increment(ref failedCount);
                    }
                });
                // Parallel.ForEach does not await the async lambdas, so it returns early. This
                // loop polls once a second until every expected name has its link or has failed.
                while (this.Dic_Name_RealUrl.Count + failedCount != expectedCount)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {

            }



        }
        /// <summary>
        /// Follows the share page to an embedded frame page, posts that page's sign value, then
        /// requests the resulting address and returns the target of its redirect. Any failed step
        /// throws to the caller.
        /// </summary>
        private async Task<string> GetFileRealUrlAsync(string fileShareUrl)
        {
            HttpClientHandler handler = new HttpClientHandler()
            {
                UseProxy = false,
                AllowAutoRedirect = false,

            };


            using (HttpClient httpClient = new HttpClient(handler))
            {
                //如果服务器禁止了此访问，则会抛出异常
                string result = await httpClient.GetStringAsync(fileShareUrl);

                // HTML comments are stripped first so that a commented-out frame cannot be matched
                // instead of the live one.
                result = Regex.Replace(result, "<!--.*?-->", "", RegexOptions.Singleline);

                // src is a host-relative path, which is why Host is put in front of it.
                string src = Regex.Match(result, @"src=""(?<src>.*?)""\s*frameborder=").Groups["src"].Value;
                src = $"{this.Host}{src}";

                result = await httpClient.GetStringAsync(src);
                // The frame page holds the sign value in a quoted ajaxdata variable.
                string ajaxdata = Regex.Match(result, @"ajaxdata\s*=\s*'(?<ajaxdata>.*?)';").Groups["ajaxdata"].Value;

                fileShareUrl = $"{this.Host}/ajaxm.php";
                // The frame page is sent as the Referer. Because it is set on the default headers,
                // it also goes with the final GET.
                httpClient.DefaultRequestHeaders.Add("Referer", src);
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("action", "downprocess");
                postData.Add("sign", ajaxdata);
                postData.Add("ves", "1");
                HttpResponseMessage responseMessage = await httpClient.PostAsync(fileShareUrl,
                                                      new FormUrlEncodedContent(postData));
                result = await responseMessage.Content.ReadAsStringAsync();
                UrlEntity urlEntity = JsonConvert.DeserializeObject<UrlEntity>(result);
                // Joins the two JSON fields into the download address. For example, dom "D" and
                // url "U" give "D/file/U".
                fileShareUrl = $"{urlEntity.dom}/file/{urlEntity.url}";

                httpClient.DefaultRequestHeaders.Add("Accept-Language", "zh-CN,zh;q=0.8,zh-TW;q=0.7,zh-HK;q=0.5,en-US;q=0.3,en;q=0.2");

                responseMessage = await httpClient.GetAsync(fileShareUrl);

                // Reads the redirect target from the response without following it; this target is
                // the link that gets returned.
                fileShareUrl = responseMessage.Headers.Location.AbsoluteUri;


                return fileShareUrl;

            }

        }




    }
