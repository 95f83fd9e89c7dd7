/*
 * Checks the phone, visitor, chat, role, sign-task and date helpers of function, funsub and
 * ConvertTime against the database, seeding rows with Site.Exec and reading them back with
 * Site.Query. Calls that need the site's settings, a request or HttpRuntime.Cache run inside an
 * AppDomain made by SiteDomain. The test passes input in with SetData, runs a static method there
 * with DoCallBack, reads the result back with GetData and unloads the domain in a finally block.
 * Random ids from NewId and names from Site.Unique keep the rows of one run apart from rows left
 * by earlier runs.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using Xunit;

namespace ALVENEX.Tests
{
    /// <summary>Runs after the other tests, by itself: GetVisitID reads the highest visitor id and one test swaps tbl_vistor for an empty copy.</summary>
    [CollectionDefinition("Database alone", DisableParallelization = true)]
    public class DatabaseAlone
    {
    }

    /// <summary>The helpers of function and funsub that the larger program calls, against the database.</summary>
    [Collection("Database alone")]
    public class FunctionTests
    {
        /// <summary>
        /// Returns a random id in [1000000, int.MaxValue). Each call seeds its own Random from a
        /// Guid hash, so two calls in the same clock tick don't share a seed and repeat a value.
        /// </summary>
        private static int NewId()
        {
            return new Random(Guid.NewGuid().GetHashCode()).Next(1000000, int.MaxValue);
        }

        [Theory]
        [InlineData("", "02512345678", "江苏省南京市")]
        [InlineData("", "025", "江苏省南京市")]
        [InlineData("9", "913812345678", "江苏南京")]
        [InlineData("", "00441234567", "英国")]
        [InlineData("", "400", "400电话")]
        [InlineData("", "110", "特服号")]
        [InlineData("", "95555", "特服号")]
        [InlineData("", "16912345678", "未知区域")]
        public void GetPhoneRegionNamesTheRegion(string prefix, string phone, string expected)
        {
            // Each case clears and reinserts the same lookup rows, so reruns never add duplicates
            // and only the rows written here exist for the codes 25, 251 and 44 and the mobile
            // block 1381234.
            Site.Exec("delete from tbl_phonesource where Citynum in (@p0,@p1)", "25", "251");
            Site.Exec("insert into tbl_phonesource(Citynum,Region,Cityname) values(@p0,@p1,@p2)", "25", "江苏省", "南京市");
            Site.Exec("delete from tbl_telsource where num=@p0", "1381234");
            Site.Exec("insert into tbl_telsource(num,city) values(@p0,@p1)", "1381234", "江苏南京");
            Site.Exec("delete from tbl_country where Ldc in (@p0,@p1)", "44", "441");
            Site.Exec("insert into tbl_country(Ldc,Countryname) values(@p0,@p1)", "44", "英国");
            // The cases cover an area-code landline, a bare area code, a mobile behind the prefix
            // argument, an international number, a 400 number, two short service numbers and an
            // unmatched 169 mobile.
            Assert.Equal(expected, function.GetPhoneRegion(prefix, phone));
        }

        [Theory]
        [InlineData("#138*12345678", "13812345678")]
        [InlineData("1381234567890", "13812345678")]
        [InlineData("1381234", "")]
        [InlineData("1691234567", "")]
        [InlineData("02512345678901", "02512345678")]
        [InlineData("057112345678", "057112345678")]
        [InlineData("4001234567890", "4001234567")]
        [InlineData("95555123", "95555")]
        [InlineData("12", "")]
        public void CheckPhoneCutsTheNumberToItsLength(string phone, string expected)
        {
            // The cases expect non-digits to be dropped and each kind of number cut to its own
            // length: 11 digits for a mobile, 11 for 025, 12 for 0571, 10 for 400 and 5 for 95555.
            // Too short or unmatched input gives "".
            Assert.Equal(expected, function.CheckPhone(phone));
        }

        [Fact]
        public void GetKhNameNumFindsTheVisitorByPhone()
        {
            // An 11-digit mobile: NewId padded to ten digits loses its first two, so 1234567 gives
            // "0001234567", then "01234567", then "13901234567".
            string phone = "139" + NewId().ToString("D10").Substring(2);
            int vistorid = NewId();
            Site.Exec("insert into tbl_vistor(name,Vistorid,callnum,Mobilephone1) values(@p0,@p1,@p2,@p3)", "张三", vistorid, 2, phone);
            // The answer is "0|", the visitor id, "*", the name, "|" and the call count; a phone
            // with no visitor gives just "|".
            Assert.Equal("0|" + vistorid + "*张三|2", function.GetKhNameNum(phone));
            Assert.Equal("|", function.GetKhNameNum("0" + NewId().ToString("D10")));
        }

        [Fact]
        public void GetChatListMovesTimesToTheNewestMessage()
        {
            int enterid = NewId();
            string user = Site.Unique("chat");
            DateTime newest = DateTime.Today.AddHours(10).AddMinutes(30);
            // Two messages between the same pair in one enterprise, five minutes apart; the
            // multi-row VALUES reuses @p0 to @p3 and differs only in the time.
            Site.Exec("insert into tbl_enterchatlist(enterid,userid,userid1,content,chattime) values(@p0,@p1,@p2,@p3,@p4),(@p0,@p1,@p2,@p3,@p5)", enterid, "boss", user, "早", newest.AddMinutes(-5), newest);
            // times starts at today's midnight, before both messages, so both come back.
            string times = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss");
            DataSet ds = function.GetChatList(user, enterid.ToString(), "", ref times);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // times is passed by ref and comes back as the chattime of the newest message, in the
            // same format.
            Assert.Equal(newest.ToString("yyyy-MM-dd HH:mm:ss"), times);
        }

        [Fact]
        public void GetChatListWithNoNewMessageSetsTimesToNow()
        {
            string times = "2000-01-01 00:00:00";
            function.GetChatList(Site.Unique("chat"), NewId().ToString(), "", ref times);
            // A fresh user and enterprise have no messages, so times is set to the current time;
            // the one-minute window allows for the time the call takes.
            Assert.InRange(DateTime.ParseExact(times, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void OutcallGivesALocalNumberTheRegionOfTheEnterprise()
        {
            Site.Exec("delete from tbl_phonesource where Citynum=@p0", "591");
            Site.Exec("insert into tbl_phonesource(Citynum,Region,Cityname) values(@p0,@p1,@p2)", "591", "福建省", "福州市");
            // Site.Exec returns the new row's id. The first enterprise's local_ldc 591 has a
            // region row; the second's, 5999, has none.
            long[] enterids = { Site.Exec("insert into tbl_enterpriseu(Acount,local_ldc) values('acc','591')"), Site.Exec("insert into tbl_enterpriseu(Acount,local_ldc) values('acc','5999')") };
            AppDomain site = SiteDomain();
            try
            {
                site.SetData("enterids", enterids);
                // DoCallBack runs Outcalls inside the site's domain; only the enterids array goes
                // in and the regions array comes out, through SetData and GetData.
                site.DoCallBack(Outcalls);
                // An eight-digit number with no area code takes the region of the enterprise in
                // the session, or 未知区域 when its local_ldc has no row.
                Assert.Equal(new[] { "福建省福州市", "未知区域" }, site.GetData("regions"));
            }
            finally
            {
                // Unloading drops the domain with its settings and cache, even when the assertion
                // fails.
                AppDomain.Unload(site);
            }
        }

        /// <summary>function.outcall of a local number in a request whose session holds each enterprise.</summary>
        private static void Outcalls()
        {
            long[] enterids = (long[])AppDomain.CurrentDomain.GetData("enterids");
            string[] regions = new string[enterids.Length];
            for (int i = 0; i < enterids.Length; i++)
            {
                // A new context and InProc session for each enterprise, so one call's enterid
                // never carries over to the next.
                HttpContext context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
                SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                context.Session["enterid"] = enterids[i];
                // outcall reads the session through HttpContext.Current, so the context must be
                // set before the call.
                HttpContext.Current = context;
                regions[i] = function.outcall("87654321");
            }
            AppDomain.CurrentDomain.SetData("regions", regions);
        }

        [Fact]
        public void TextToImageEncodesPlainChatText()
        {
            AppDomain site = SiteDomain();
            try
            {
                site.DoCallBack(TextToImage);
                // The tags come back HTML-encoded, not as markup.
                Assert.Equal("&lt;b&gt;hi&lt;/b&gt;", site.GetData("html"));
            }
            finally
            {
                AppDomain.Unload(site);
            }
        }

        private static void TextToImage()
        {
            AppDomain.CurrentDomain.SetData("html", funsub.TextToImage("<b>hi</b>"));
        }

        [Fact]
        public void GetUserNameReadsTheNameInTheEnterprise()
        {
            string logname = Site.Unique("u");
            int enterid = NewId();
            Site.Exec("insert into tbl_user(logname,name,enterid) values(@p0,@p1,@p2)", logname, "王五", enterid);
            Assert.Equal("王五", function.GetUserName(logname, enterid.ToString()));
            // The same logname under the next enterprise id has no row and gives "".
            Assert.Equal("", function.GetUserName(logname, (enterid + 1).ToString()));
        }

        /// <summary>Once HttpRuntime.Cache is touched, Mono reads the settings as a web application's: a
        /// domain of its own, set up as the site's, finds them in the site's Web.config.</summary>
        private static AppDomain SiteDomain()
        {
            // The new domain copies the test domain's setup; .appPath points four directories up
            // from the test output to src/ALVENEX, where the site's Web.config is.
            AppDomain site = AppDomain.CreateDomain("site", null, AppDomain.CurrentDomain.SetupInformation);
            site.SetData(".appPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/ALVENEX")));
            site.SetData(".appVPath", "/");
            site.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            return site;
        }

        // bash site.sh test runs this once more with the clock at 2027-01-31 12:00, a day after
        // which next month is shorter.
        [Fact]
        public void CurrentMonthCacheHoldsThisMonth()
        {
            AppDomain site = SiteDomain();
            try
            {
                site.DoCallBack(CurrentMonth);
                // The cached value is the month as yyyy-MM.
                Assert.Equal(DateTime.Today.ToString("yyyy-MM"), site.GetData("month"));
            }
            finally
            {
                AppDomain.Unload(site);
            }
        }

        private static void CurrentMonth()
        {
            AppDomain.CurrentDomain.SetData("month", function.GetCurrentMonthCache());
        }

        [Fact]
        public void CutimeGivesTheTimeForTodayAndTheDateForAnotherDay()
        {
            // The expected strings use 月 and 日 and assume zh-CN formatting, so the thread's
            // culture is set first.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            DateTime morning = DateTime.Today.AddHours(9).AddMinutes(5), yearAgo = morning.AddYears(-1);
            // Today's time shows as hour:minutes with no leading zero on the hour; any other day
            // shows as month 月 day 日.
            Assert.Equal("9:05", ConvertTime.Cutime(morning));
            Assert.Equal(yearAgo.Month + "月" + yearAgo.Day + "日", ConvertTime.Cutime(yearAgo));
        }

        [Fact]
        public void GetRolePermisionFindsTheFunctionInTheRoleRights()
        {
            int enterid = NewId();
            // kfright holds the role's function codes, comma-separated.
            long role = Site.Exec("insert into tbl_pos(PosName,kfright,haveoa,enterid) values(@p0,@p1,@p2,@p3)", "客服", "A01,B02", 0, enterid);
            AppDomain site = SiteDomain();
            try
            {
                site.SetData("role", new[] { role.ToString(), enterid.ToString() });
                site.DoCallBack(RolePermisions);
                // A code in the role's rights comes back as itself; a role with no row, or a code
                // not in the list, gives "".
                Assert.Equal(new[] { "A01", "B02", "", "" }, site.GetData("rights"));
            }
            finally
            {
                AppDomain.Unload(site);
            }
        }

        private static void RolePermisions()
        {
            string[] role = (string[])AppDomain.CurrentDomain.GetData("role");
            // The id after the role just inserted, which has no row when the calls run.
            string other = (long.Parse(role[0]) + 1).ToString();
            AppDomain.CurrentDomain.SetData("rights", new[] { function.GetRolePermision(role[0], "A01", role[1]), function.GetRolePermision(role[0], "B02", role[1]), function.GetRolePermision(other, "B02", role[1]), function.GetRolePermision(role[0], "C03", role[1]) });
        }

        [Fact]
        public void GetSignTaskFromTheProcessIsStoredByCreateReturnId()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            int signId = NewId();
            // Process signId has users 3 and 7 at level 1 and user 9 at level 2.
            Site.Exec("insert into tbl_sign_proc_node(SignId,SignLevel,UserId,UserName) values(@p0,1,3,@p1),(@p0,1,7,@p2),(@p0,2,9,@p3)", signId, "张三", "李四", "王五");
            // Type "0" with a process id: the task's signers come from the process's level-1
            // nodes.
            SignTask task = function.GetSignTask("0", "合同", "5", "赵六", signId.ToString(), "");
            Assert.Equal("3,7", task.SignUserIds);
            Assert.Equal("张三,李四", task.SignUserNames);
            // CreateReturnId stores the task and returns its Id, which the query reads back.
            DataRow row = Site.Query("select * from tbl_sign_task where Id=@p0", function.CreateReturnId(task)).Rows[0];
            // The task name is today's date as yyyy-MM-dd followed by the given name.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + "合同", row["TaskName"]);
            Assert.Equal(signId, row["SginId"]);
            Assert.Equal(1, row["Type"]);
            // SignProcNodeUserid holds the users of every level, 3,7,9, while SignUserIds holds
            // level 1 only.
            Assert.Equal("3,7,9", row["SignProcNodeUserid"]);
            Assert.Equal(DateTime.Today, ((DateTime)row["CreateTime"]).Date);
        }

        [Fact]
        public void GetSignTaskForGivenUsersIsStoredByCreateReturnId()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            // Type "1" with the user ids and names given directly, with no process.
            SignTask task = function.GetSignTask("1", "请假", "5", "赵六", "3,7", "张三,李四");
            DataRow row = Site.Query("select * from tbl_sign_task where Id=@p0", function.CreateReturnId(task)).Rows[0];
            // Without a process the stored SginId is 0 and the stored Type is 2, and the node user
            // list equals the given ids.
            Assert.Equal(0, row["SginId"]);
            Assert.Equal(2, row["Type"]);
            Assert.Equal("3,7", row["SignUserIds"]);
            Assert.Equal("张三,李四", row["SignUserNames"]);
            Assert.Equal("3,7", row["SignProcNodeUserid"]);
        }

        [Fact]
        public void GetVisitIDIsOneMoreThanTheHighestVisitorId()
        {
            // One more than the highest Vistorid, or 1 for an empty table.
            long next = Convert.ToInt64(Site.Query("select ifnull(max(Vistorid),0)+1 from tbl_vistor").Rows[0][0]);
            Site.Exec("insert into tbl_vistor(name,Vistorid) values(@p0,@p1)", Site.Unique("v"), next);
            // With max 41, next is 42; a visitor with id 42 is inserted and GetVisitID must answer
            // "43".
            Assert.Equal((next + 1).ToString(), funsub.GetVisitID());
        }

        [Fact]
        public void GetVisitIDStartsWithTenRandomDigitsWhenNoVisitorHasAnId()
        {
            // An empty copy of tbl_vistor takes its place for the one call.
            string empty = Site.Unique("tbl_vistor_empty"), kept = Site.Unique("tbl_vistor_kept");
            Site.Exec("create table " + empty + " like tbl_vistor");
            // One RENAME TABLE statement swaps both names at once, so tbl_vistor always exists
            // under that name.
            Site.Exec("rename table tbl_vistor to " + kept + ", " + empty + " to tbl_vistor");
            string id;
            try
            {
                id = funsub.GetVisitID();
            }
            finally
            {
                // The finally block swaps the tables back and drops the empty copy even when
                // GetVisitID throws, so later tests see the real visitors.
                Site.Exec("rename table tbl_vistor to " + empty + ", " + kept + " to tbl_vistor");
                Site.Exec("drop table " + empty);
            }
            // Ten digits: the first in 1 to 8, the other nine in 0 to 8.
            Assert.Matches("^[1-8][0-8]{9}$", id);
        }
    }
}
