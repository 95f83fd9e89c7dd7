/*
 * Handles HTTP requests that name a Getui push action in the "cmd" parameter: fetching a token,
 * sending a push message, or querying a user's online status. ProcessRequest picks the action, and
 * each action method reads its own request parameters, calls AppGeTuiHelper and returns that
 * helper's string. The string is written unchanged as a plain-text response. On any exception an
 * action logs the message and returns an empty string, so the client gets an empty body instead of
 * an error.
 */
using ALVENEX.Common;
using System.Web;
using System;
using System.Threading.Tasks;

namespace ALVENEX.handle
{
    /// <summary>
    /// 应用Get推助手
    /// </summary>
    public class getui : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            String cmd = "";
            cmd = (context.Request["cmd"]).ToString();
            // A cmd value that matches no case falls to default, which writes nothing and leaves
            // the response body empty.
            switch (cmd)
            {
                case "GetAppGeTuitoken":
                    context.Response.Write(GetAppGeTuitoken(context));
                    break;
                case "GeTuioPush":
                    context.Response.Write(GeTuioPush(context));
                    break;
                case "GetGeTuiuserstatus":
                    context.Response.Write( GetGeTuiuserstatus(context));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 通过验证获取token
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string GetAppGeTuitoken(HttpContext context)
        {
            string toback = "";
            // If the helper throws, the log records the failure and toback keeps its empty value,
            // so the caller writes an empty response.
            try
            {
                toback = AppGeTuiHelper.GetAppGeTuiToken();
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("获取个推token失败：", ex.Message);
            }
            return toback;
        }
        /// <summary>
        /// 获取消息并推送
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string GeTuioPush(HttpContext context)
        {
            string toback = "";
            string touserid = "";
            string title = "";
            string body = "";
            string type = "";
            string logname = "";
            string gourl = "";
            try
            {
                // Each parameter the request lacks stays an empty string and is passed to the
                // helper as is.
                if (context.Request["touserid"] != null)
                {
                    touserid = (context.Request["touserid"]).ToString();
                }
                if (context.Request["title"] != null)
                {
                    title = (context.Request["title"]).ToString();
                }
                if (context.Request["body"] != null)
                {
                    body = (context.Request["body"]).ToString();
                }
                if (context.Request["type"] != null)
                {
                    type = (context.Request["type"]).ToString();
                }
                if (context.Request["logname"] != null)
                {
                    logname = (context.Request["logname"]).ToString();
                }
                if (context.Request["gourl"] != null)
                {
                    gourl = (context.Request["gourl"]).ToString();
                }
                // The push runs on a thread-pool thread while this request thread blocks on Result
                // until it finishes. A failure inside it comes out of Result as an
                // AggregateException, which the catch below logs.
                toback = Task.Run(() =>
                   {
                       return
                       AppGeTuiHelper.GeTuiPush(touserid, title, body, gourl, type, logname);
                   }).Result;
                // Only a push that returns is logged here. A thrown one skips this line and is
                // logged by the catch.
                CommonMethod.writeLogo("个推推送返回结果===", toback);
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("个推推送消息失败：", ex.Message);
            }
            return toback;
        }

        /// <summary>
        /// 获取用户在线状态
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string GetGeTuiuserstatus(HttpContext context)
        {
            string toback = "";
            try
            {
                string cid = "";
                // A missing cid reaches the helper as an empty string.
                if (context.Request["cid"] != null)
                {
                    cid = (context.Request["cid"]).ToString();
                }
                toback = AppGeTuiHelper.GetGeTuiuserstatus(cid);
            }
            catch (Exception ex)
            {
                CommonMethod.writeLogo("个推推送消息失败：", ex.Message);
            }
            return toback;
        }

        public bool IsReusable
        {
            get
            {
                // Returning false keeps ASP.NET from reusing this handler instance for another
                // request.
                return false;
            }
        }
    }
}
