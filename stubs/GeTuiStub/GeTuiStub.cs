// A stand-in for the push service's REST interface, for running and testing the site on this
// machine (the real service can't be reached from here). It is not the service: it keeps what it
// is sent in memory and delivers nothing.
//   mono GeTuiStub.exe PORT APPID APPKEY MASTERSECRET [ONLINE_CID ...]
// On http://127.0.0.1:PORT/v2/APPID/:
//   POST auth             {sign, timestamp, appkey}: a token when sign = sha256 hex of appkey + timestamp + mastersecret
//   POST push/single/cid  (header token) records the notification under the client id with a new task id
//   GET  user/status/CID  (header token) online for the client ids named at start, offline for others
//   GET  stub/pushes/CID  what was recorded for CID (for the tests)
// Answers are {"code":0,"msg":"success","data":...}; a wrong sign or token gets a non-zero code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

class GeTuiStub
{
    static string appKey, masterSecret;
    static HashSet<string> online, tokens = new HashSet<string>();
    static Dictionary<string, JArray> pushes = new Dictionary<string, JArray>();

    static void Main(string[] args)
    {
        appKey = args[2];
        masterSecret = args[3];
        online = new HashSet<string>(args.Skip(4));
        string prefix = "/v2/" + args[1] + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            JObject answer;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                answer = path.StartsWith(prefix) ? Answer(context.Request, Uri.UnescapeDataString(path.Substring(prefix.Length)))
                    : Fail(404, "no such route");
            }
            catch (Exception ex)
            {
                answer = Fail(500, ex.Message);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
                context.Response.ContentType = "application/json;charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the caller went away (the site restarting mid-request): serve the next one
            }
        }
    }

    static JObject Answer(HttpListenerRequest request, string route)
    {
        if (request.HttpMethod == "POST" && route == "auth")
        {
            JObject body = Body(request);
            if ((string)body["appkey"] != appKey || (string)body["sign"] != Sha256(appKey + (string)body["timestamp"] + masterSecret))
            {
                return Fail(10001, "sign is wrong");
            }
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            long expire = (long)(DateTime.UtcNow.AddDays(1) - new DateTime(1970, 1, 1)).TotalMilliseconds;
            return Ok(new JObject { { "expire_time", expire.ToString() }, { "token", token } });
        }
        if (route.StartsWith("stub/pushes/"))
        {
            JArray recorded;
            return Ok(pushes.TryGetValue(route.Substring("stub/pushes/".Length), out recorded) ? recorded : new JArray());
        }
        if (request.Headers["token"] == null || !tokens.Contains(request.Headers["token"]))
        {
            return Fail(10002, "token is missing or wrong");
        }
        if (request.HttpMethod == "POST" && route == "push/single/cid")
        {
            JObject body = Body(request);
            string cid = (string)body["audience"]["cid"][0];
            JObject notification = (JObject)body["push_message"]["notification"];
            string taskId = "task-" + Guid.NewGuid().ToString("N");
            if (!pushes.ContainsKey(cid))
            {
                pushes[cid] = new JArray();
            }
            pushes[cid].Add(new JObject { { "taskid", taskId }, { "title", notification["title"] }, { "body", notification["body"] }, { "payload", notification["payload"] } });
            return Ok(new JObject { { taskId, new JObject { { cid, online.Contains(cid) ? "successed_online" : "successed_offline" } } } });
        }
        if (request.HttpMethod == "GET" && route.StartsWith("user/status/"))
        {
            string cid = route.Substring("user/status/".Length);
            return Ok(new JObject { { cid, new JObject { { "status", online.Contains(cid) ? "online" : "offline" } } } });
        }
        return Fail(404, "no such route");
    }

    static JObject Body(HttpListenerRequest request)
    {
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            return JObject.Parse(reader.ReadToEnd());
        }
    }

    static string Sha256(string text)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
        }
    }

    static JObject Ok(JToken data)
    {
        return new JObject { { "code", 0 }, { "msg", "success" }, { "data", data } };
    }

    static JObject Fail(int code, string msg)
    {
        return new JObject { { "code", code }, { "msg", msg } };
    }
}
