/*
 * Passes push-service calls through to AppGeTuiHelper, chosen by the request value cmd: fetch a
 * token, push a message to a user, or query a client id's status. Each method reads its optional
 * inputs, treating absent ones as empty strings, calls the helper, and writes the helper's text
 * back unchanged. Any exception is caught and its message logged through CommonMethod.writeLogo.
 * The client then receives an empty string instead.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using ALVENEX.Common;
using Newtonsoft.Json;

namespace ALVENEX.handle
{
    public class getui : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string method = "";
            // cmd is required: without it, ToString throws before the switch. An unrecognised cmd
            // writes nothing.
            method = context.Request["cmd"].ToString();
            switch (method)
            {
                case "GetAppGeTuitoken":
                    context.Response.Write(GetAppGeTuitoken(context));
                    break;
                case "GeTuioPush":
                    context.Response.Write(GeTuioPush(context));
                    break;
                case "GetGeTuiuserstatus":
                    context.Response.Write(GetGeTuiuserstatus(context));
                    break;

            }
        }

        public string GetAppGeTuitoken(HttpContext context)
        {
            string responseContent = "";
            try
            {
                // Nothing is passed from the request; the token text comes back exactly as the
                // helper returns it.
                responseContent = AppGeTuiHelper.GetAppGeTuiToken();
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("获取个推token失败：", ex.Message);
            }
            return responseContent;
        }

        public string GeTuioPush(HttpContext context)
        {
            string responseContent = "";        
            string touserid="";
            string title = "";
            string body ="";
            string type = "";
            string logname = "";
            string gourl = "";
            try
            {            
                if (context.Request["touserid"] != null)
                {
                    touserid= context.Request["touserid"].ToString();
                }
                if (context.Request["title"] != null)
                {
                    title = context.Request["title"].ToString();
                }
                if (context.Request["body"] != null)
                {
                    body = context.Request["body"].ToString();
                }
                if (context.Request["type"] != null)
                {
                    type = context.Request["type"].ToString();
                }
                if (context.Request["logname"] != null)
                {
                    logname = context.Request["logname"].ToString();
                }
                if (context.Request["gourl"] != null)
                {
                    gourl = context.Request["gourl"].ToString();
                }
                // Task.Run moves the helper call onto a thread-pool thread, and .Result blocks the
                // request until that call ends. A failure inside it arrives as an
                // AggregateException, so the message logged below is the wrapper's rather than the
                // inner error's.
                responseContent = Task.Run(() => AppGeTuiHelper.GeTuiPush(touserid, title, body, gourl, type, logname)).Result;
                // The raw response is logged on success too, so every push leaves a log entry.
                CommonMethod.writeLogo("个推推送返回结果===",responseContent);
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("个推推送消息失败：", ex.Message);
            }


            return responseContent;
        }

        public string GetGeTuiuserstatus(HttpContext context)
        {
            string responseContent = "";
            try
            {
                string cid = "";

                if (context.Request["cid"] != null)
                {
                    cid = context.Request["cid"].ToString();
                }
                // An absent cid is passed on to the helper as an empty string.
                responseContent = AppGeTuiHelper.GetGeTuiuserstatus(cid);
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("个推推送消息失败：", ex.Message);
            }


            return responseContent;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
