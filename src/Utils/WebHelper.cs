/*
 * Sends one HTTP request and returns the response body as text. GET sends no body, while other
 * methods write the argument as the body with the given content type. One layer of quoting is then
 * removed from the reply: every backslash and one surrounding pair of double quotes, so a JSON
 * object the server returned as a quoted string can be deserialized directly. Errors while sending
 * the request or getting or reading the response are logged and returned as a serialized APIResult
 * with State false, so callers parse JSON instead of catching an exception.
 */
using Newtonsoft.Json;
using EVMETOR.Food.Tools.Models;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace EVMETOR.Food.Tools.Utils
{
    public class WebHelper
    {
        public static string InovkeQueryNew(string argument, string url, string method, string contentType = "application/text")
        {
            Logger.Info($"【#001】 InovkeQueryNew URL:{url}; argument:{argument}; method:{method} 开始请求");
            byte[] byteArray = Encoding.UTF8.GetBytes(argument);
            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
            webRequest.Method = method;
            webRequest.KeepAlive = true;
            //30秒超时
            webRequest.Timeout = 30000;
            webRequest.Headers.Add("ContentLength", byteArray.Length.ToString());
            try
            {
                // For GET the contentType parameter is not used and no request stream is opened,
                // because HttpWebRequest refuses to send a body with GET.
                if (method.ToLower() == "get")
                {
                    webRequest.ContentType = "application/text";
                }
                else
                {
                    webRequest.ContentType = contentType;
                    // Disposing the writer closes the request stream, which has to happen before
                    // GetResponse is called.
                    Stream stream = webRequest.GetRequestStream();
                    using (StreamWriter requestWriter = new StreamWriter(stream))
                    {
                        requestWriter.Write(argument);
                    }
                }
                HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse;
                Stream responseStream = webResponse.GetResponseStream();
                string responseContent = "";
                using (StreamReader responseReader = new StreamReader(responseStream))
                {
                    responseContent = responseReader.ReadToEnd();
                }
                Logger.Info($"【#002】 InovkeQueryNew URL:{ url}; request result(编辑前):{responseContent} ");
                // For example, a reply of "{\"State\":true,\"Data\":\"12\"}" loses its backslashes
                // here and its outer quotes in the steps below, leaving
                // {"State":true,"Data":"12"}.
                responseContent = responseContent.Replace("\\", "");
                if (responseContent.StartsWith("\""))
                {
                    responseContent = responseContent.Substring(1);
                }
                if (responseContent.EndsWith("\""))
                {
                    responseContent = responseContent.Substring(0, responseContent.Length - 1);
                }
                Logger.Info($"【#003】 InovkeQueryNew URL:{ url}; request result(编辑后):{responseContent} ");
                return responseContent;
            }
            catch (Exception ex)
            {
                var rtnStr = $"【#004】 InovkeQueryNew url:{url};远程连接报错/发生异常！";
                Logger.Info(rtnStr);
                Logger.Error(ex, rtnStr);
                //错误状态的应答也要关闭,否则占着连接
                (ex as WebException)?.Response?.Close();
                // Msg carries the exception message, while Code and Data stay null.
                var err = new APIResult()
                {
                    Msg = "调用失败：" + ex.Message,
                    State = false
                };
                return JsonConvert.SerializeObject(err);
            }
        }
    }
}
