using System;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ALVENEX.Common
{
    /// <summary>
    /// Client of the push service's REST interface: a token from app key, timestamp and sign,
    /// a single push to one client id, and a client id's status. The address and keys come from
    /// the appSettings GeTuiBaseUrl, GeTuiAppId, GeTuiAppKey and GeTuiMasterSecret of Web.config.
    /// </summary>
    public static class AppGeTuiHelper
    {
        private static string Setting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        private static string Url(string path)
        {
            return Setting("GeTuiBaseUrl").TrimEnd('/') + "/" + Setting("GeTuiAppId") + path;
        }

        private static string Send(string method, string path, string token, JObject body)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json;charset=utf-8";
                if (token != null)
                {
                    client.Headers["token"] = token;
                }
                return method == "GET" ? client.DownloadString(Url(path)) : client.UploadString(Url(path), method, body.ToString());
            }
        }

        /// <summary>Signs in with app key, timestamp and sha256(appkey + timestamp + mastersecret); returns the token.</summary>
        public static string GetAppGeTuiToken()
        {
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            string sign;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Setting("GeTuiAppKey") + timestamp + Setting("GeTuiMasterSecret")));
                sign = BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
            JObject answer = JObject.Parse(Send("POST", "/auth", null, new JObject { { "sign", sign }, { "timestamp", timestamp }, { "appkey", Setting("GeTuiAppKey") } }));
            if ((int)answer["code"] != 0)
            {
                throw new Exception(answer.ToString());
            }
            return (string)answer["data"]["token"];
        }

        /// <summary>Pushes title and body to the client id touserid, with gourl, type and logname as payload; returns the service's answer.</summary>
        public static string GeTuiPush(string touserid, string title, string body, string gourl, string type, string logname)
        {
            JObject payload = new JObject { { "gourl", gourl }, { "type", type }, { "logname", logname } };
            JObject message = new JObject
            {
                { "request_id", Guid.NewGuid().ToString("N") },
                { "audience", new JObject { { "cid", new JArray(touserid) } } },
                { "push_message", new JObject { { "notification", new JObject { { "title", title }, { "body", body }, { "click_type", "payload" }, { "payload", payload.ToString(Newtonsoft.Json.Formatting.None) } } } } }
            };
            return Send("POST", "/push/single/cid", GetAppGeTuiToken(), message);
        }

        /// <summary>The service's answer on the status of the client id cid.</summary>
        public static string GetGeTuiuserstatus(string cid)
        {
            return Send("GET", "/user/status/" + Uri.EscapeDataString(cid), GetAppGeTuiToken(), null);
        }
    }
}
