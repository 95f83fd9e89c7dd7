/*
 * Checks sign-in, sign-out, login redirects and the contacts page of the site over HTTP. AddUser
 * writes a user under a new enterprise; SignIn posts the login form through PostBack, which first
 * GETs the page to collect the hidden __ fields the page needs on a postback. Each test uses its
 * own cookie container, so the session made by signing in stays within that test's client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ALVENEX.Tests
{
    public class LoginTests
    {
        /// <summary>Posts fields back to path with the hidden __ fields of a GET of path.</summary>
        private static HttpResponseMessage PostBack(HttpClient client, string path, Dictionary<string, string> fields)
        {
            // The page is fetched first because a WebForms postback must carry the hidden fields
            // from that same page.
            string page = client.GetStringAsync(path).Result;
            // The pattern expects name, id and value in that order within the input tag.
            foreach (Match m in Regex.Matches(page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                // Values are HTML-decoded before posting, as the page wrote them encoded. The
                // caller's dictionary is changed in place.
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            }
            return client.PostAsync(path, new FormUrlEncodedContent(fields)).Result;
        }

        private static HttpResponseMessage SignIn(HttpClient client, string logname, string password)
        {
            // The button's name and text are posted, because WebForms raises the click only for
            // the button whose name appears in the form.
            return PostBack(client, "login.aspx", new Dictionary<string, string> { { "logname", logname }, { "password", password }, { "signin", "登录" } });
        }

        /// <summary>A user of a new enterprise; returns the enterprise's Id.</summary>
        private static long AddUser(string logname, string password, string name, string acount)
        {
            long enterId = Site.Exec("insert into tbl_enterpriseu(Acount) values(@p0)", acount);
            Site.Exec("insert into tbl_user(logname,password,name,EnterID) values(@p0,@p1,@p2,@p3)", logname, password, name, enterId);
            return enterId;
        }

        [Fact]
        public void SignInShowsTheUsersAccount()
        {
            // A second user in another enterprise lets the test check that the page shows nothing
            // of theirs.
            string a = Site.Unique("a"), b = Site.Unique("b");
            AddUser(a, "pa", "张三" + a, "acc" + a);
            AddUser(b, "pb", "李四" + b, "acc" + b);
            using (HttpClient client = Site.NewClient(new CookieContainer()))
            {
                HttpResponseMessage answer = SignIn(client, a, "pa");
                // A good sign-in answers 302 to account.aspx.
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                Assert.EndsWith("account.aspx", answer.Headers.Location.ToString());
                string page = client.GetStringAsync("account.aspx").Result;
                Assert.Contains("value=\"acc" + a + "\"", page);
                Assert.Contains("value=\"张三" + a + "\"", page);
                Assert.Contains("value=\"" + a + "\"", page);
                // b's logname is in b's name and account too, so no part of the second user
                // appears.
                Assert.DoesNotContain(b, page);
            }
        }

        [Theory]
        [InlineData("pa", "wrong")]
        [InlineData("", "")]
        public void WrongOrEmptyPasswordStaysOnLogin(string stored, string password)
        {
            string a = Site.Unique("a");
            // The empty case checks that an empty stored password is not matched by an empty
            // entry.
            AddUser(a, stored, "n", "acc");
            using (HttpClient client = Site.NewClient(new CookieContainer()))
            {
                HttpResponseMessage answer = SignIn(client, a, password);
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains("<span id=\"msg\">工号或密码错误</span>", answer.Content.ReadAsStringAsync().Result);
                // No session was made, so account.aspx still redirects.
                Assert.Equal(HttpStatusCode.Found, client.GetAsync("account.aspx").Result.StatusCode);
            }
        }

        [Theory]
        [InlineData("account.aspx")]
        [InlineData("contacts.aspx")]
        public void WithoutSessionPageRedirectsToLogin(string path)
        {
            // A client with no cookies, so no session.
            HttpResponseMessage answer = Site.NewClient(new CookieContainer()).GetAsync(path).Result;
            Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
            Assert.EndsWith("login.aspx", answer.Headers.Location.ToString());
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            string a = Site.Unique("a");
            AddUser(a, "pa", "n", "acc");
            using (HttpClient client = Site.NewClient(new CookieContainer()))
            {
                SignIn(client, a, "pa");
                // Logout is a postback on account.aspx, with that page's own hidden fields.
                HttpResponseMessage answer = PostBack(client, "account.aspx", new Dictionary<string, string> { { "logout", "退出" } });
                Assert.EndsWith("login.aspx", answer.Headers.Location.ToString());
                // After logout the session is gone and account.aspx redirects to login again.
                Assert.EndsWith("login.aspx", client.GetAsync("account.aspx").Result.Headers.Location.ToString());
            }
        }

        [Fact]
        public void ContactsListColleaguesGroupsAndWeChat()
        {
            string me = Site.Unique("m"), c1 = Site.Unique("c"), c2 = Site.Unique("c"), gone = Site.Unique("g");
            long enterId = AddUser(me, "pm", "me" + me, "acc");
            // @p0, @p1 and @p3 serve as both logname and name; c1 and c2 have activestate 0, gone
            // has 1.
            Site.Exec("insert into tbl_user(logname,name,EnterID,activestate) values(@p0,@p0,@p2,0),(@p1,@p1,@p2,0),(@p3,@p3,@p2,1)", c1, c2, enterId, gone);
            long group = Site.Exec("insert into tbl_entergroup(GroupName) values(@p0)", "组" + me);
            // Group membership is keyed by logname; the second group has no member from this test.
            Site.Exec("insert into tbl_groupuser(GroupID,UserID) values(@p0,@p1)", group, me);
            Site.Exec("insert into tbl_entergroup(GroupName) values(@p0)", "other" + me);
            // The WeChat row is keyed by the user's logname.
            Site.Exec("insert into tbl_wxuser(userid,headimgurl,name) values(@p0,'//img/h.png',@p1)", me, "wx" + me);
            using (HttpClient client = Site.NewClient(new CookieContainer()))
            {
                SignIn(client, me, "pm");
                string page = client.GetStringAsync("contacts.aspx").Result;
                // The lazy match ends at the first </div>, so each tab's list must not contain a
                // nested div.
                string colleagues = Regex.Match(page, "id=\"tagContent0\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
                string groups = Regex.Match(page, "id=\"tagContent1\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
                string wechat = Regex.Match(page, "id=\"tagContent2\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
                Assert.Contains("<p>" + c1 + "</p>", colleagues);
                Assert.Contains("<p>" + c2 + "</p>", colleagues);
                Assert.DoesNotContain(gone, colleagues);
                // The 全体工号 entry is in the groups tab besides the user's own group; a group the
                // user is not in is left out.
                Assert.Contains("<p>全体工号</p>", groups);
                Assert.Contains("<p>组" + me + "</p>", groups);
                Assert.DoesNotContain("other" + me, groups);
                Assert.Contains("<p>wx" + me + "</p>", wechat);
            }
        }

        [Fact]
        public void ContactsOfAUserInNoGroupShowTheAllStaffEntry()
        {
            string me = Site.Unique("m");
            AddUser(me, "pm", "me", "acc");
            using (HttpClient client = Site.NewClient(new CookieContainer()))
            {
                SignIn(client, me, "pm");
                string page = client.GetStringAsync("contacts.aspx").Result;
                // Even with no group row, the groups tab holds the 全体工号 entry.
                Assert.Contains("<p>全体工号</p>", Regex.Match(page, "id=\"tagContent1\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value);
            }
        }
    }
}
