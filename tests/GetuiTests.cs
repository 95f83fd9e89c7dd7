/*
 * Drives the site's push handler handle/getui.ashx over HTTP and checks the results against the
 * push service named in the test settings. Stub sends a GET to that service under the configured
 * app id, with an optional token header, and parses its JSON answer. The tests check that the
 * handler's token is accepted, that a push arrives at the client id with its title, body and
 * payload, that client status is reported and that a wrong master secret gives an empty answer.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    public class GetuiTests
    {
        /// <summary>The push service stand-in's answer to a GET of path under its app id (see stubs/GeTuiStub).</summary>
        private static JObject Stub(string path, string token = null)
        {
            using (HttpClient client = new HttpClient())
            {
                // The token header is always sent, empty when no token is given.
                client.DefaultRequestHeaders.Add("token", token ?? "");
                return JObject.Parse(client.GetStringAsync(ConfigurationManager.AppSettings["GeTuiBaseUrl"] + "/" + ConfigurationManager.AppSettings["GeTuiAppId"] + "/" + path).Result);
            }
        }

        [Fact]
        public void GetAppGeTuitokenAnswersATokenTheServiceTakes()
        {
            string token = Site.Get("handle/getui.ashx?cmd=GetAppGeTuitoken");
            Assert.NotEqual("", token);
            // Code 0 on a call made with the handler's token shows the service accepts it.
            Assert.Equal(0, (int)Stub("user/status/any", token)["code"]);
        }

        [Fact]
        public void GeTuioPushAnswersTheServiceAndThePushReachesTheClientId()
        {
            // A new client id, so the service's push list for it holds only this test's push.
            string cid = Site.Unique("cid");
            JObject answer = JObject.Parse(Site.Get("handle/getui.ashx?cmd=GeTuioPush&touserid=" + cid + "&title=会议通知&body=十点开会&type=3&logname=zhang&gourl=plan.aspx"));
            Assert.Equal(0, (int)answer["code"]);
            // data has one property, whose name is the push's task id.
            string taskId = ((JObject)answer["data"]).Properties().Single().Name;
            // Single fails if the client id received no push or more than one.
            JObject push = (JObject)((JArray)Stub("stub/pushes/" + cid)["data"]).Single();
            Assert.Equal(taskId, (string)push["taskid"]);
            Assert.Equal("会议通知", (string)push["title"]);
            Assert.Equal("十点开会", (string)push["body"]);
            // The payload is a JSON string holding gourl, type and logname from the query;
            // DeepEquals ignores the order of properties.
            Assert.True(JToken.DeepEquals(new JObject { { "gourl", "plan.aspx" }, { "type", "3" }, { "logname", "zhang" } }, JObject.Parse((string)push["payload"])));
        }

        [Theory]
        [InlineData("online-cid-1", "online")]
        [InlineData("offline-cid-1", "offline")]
        public void GetGeTuiuserstatusTellsOnlineFromOffline(string cid, string status)
        {
            JObject answer = JObject.Parse(Site.Get("handle/getui.ashx?cmd=GetGeTuiuserstatus&cid=" + cid));
            // The answer's data is keyed by client id, each entry with a status.
            Assert.Equal(status, (string)answer["data"][cid]["status"]);
        }

        [Fact]
        public void AWrongMasterSecretIsRefusedAndTheHandlerAnswersEmpty()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "ALVENEX", "Web.config");
            string config = File.ReadAllText(path);
            try
            {
                // Only the quoted secret is replaced, so the site's Web.config must hold the same
                // value as the test settings for the change to take effect.
                File.WriteAllText(path, config.Replace("\"" + ConfigurationManager.AppSettings["GeTuiMasterSecret"] + "\"", "\"wrongsecret\""));
                Thread.Sleep(3000); // the site restarts on the change
                Assert.Equal("", Site.Get("handle/getui.ashx?cmd=GetAppGeTuitoken"));
            }
            finally
            {
                // The original file is written back in the finally block, followed by a second
                // wait for the restart, so later tests run against the right secret.
                File.WriteAllText(path, config);
                Thread.Sleep(3000);
            }
        }
    }
}
