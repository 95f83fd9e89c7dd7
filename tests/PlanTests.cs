/*
 * Drives the plan handler through its actions (add, list, getplandatelist, edit, end, delete),
 * checking results through the list output and direct database reads. Users are seeded with a
 * select power and an enterprise id. Add posts the standard form for a plan spanning three days
 * and then looks the plan's id up by title, so each test uses a fresh title from Site.Unique.
 * Listed finds that plan in one day's list for a given user, or returns null, which is how
 * visibility, labels and removal are checked.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    public class PlanTests
    {
        /// <summary>
        /// Seeds a user with the given name, plantaskselectpower and EnterID and returns the new
        /// logname, which the requests then pass as the user.
        /// </summary>
        private static string User(string name, int power = 0, int enterid = 1)
        {
            string logname = Site.Unique("pl");
            Site.Exec("insert into tbl_user(logname,name,plantaskselectpower,EnterID) values(@p0,@p1,@p2,@p3)", logname, name, power, enterid);
            return logname;
        }

        /// <summary>
        /// Builds the add/edit form; the tests show Level 2 listed as 重要, Level 1 as 普通 and
        /// TypeLeiXing 3 as 会议. executeman is a comma list of lognames and may be empty.
        /// </summary>
        private static Dictionary<string, string> Form(string title, string submitman, string executeman)
        {
            return new Dictionary<string, string>
            {
                ["titleinfo"] = title, ["TypeLeiXing"] = "3", ["Level"] = "2", ["starttime"] = "2031-05-10 09:00:00", ["endtime"] = "2031-05-12 18:00:00",
                ["executeman"] = executeman, ["submitman"] = submitman, ["customername"] = "c", ["mobilephonenumber"] = "13800000000", ["companyname"] = "co",
                ["phonenumber"] = "010", ["address"] = "a", ["Description"] = "d", ["noticetype"] = "1", ["noticetime"] = "2031-05-10 08:00:00"
            };
        }

        /// <summary>Adds a plan (10 to 12 May 2031) through the site; returns its id.</summary>
        private static string Add(string title, string submitman, string executeman = "")
        {
            // Inserts an enterprise row only when tbl_enterpriseu is empty, so repeated calls add
            // at most one row.
            Site.Exec("insert into tbl_enterpriseu(Acount) select 'plantest' from dual where not exists(select 1 from tbl_enterpriseu)");
            Assert.Equal("ok", Site.Post("handle/plan.ashx?action=add", Form(title, submitman, executeman)));
            // Rows[0] relies on the title matching a single plan, which the unique titles keep
            // true.
            return Site.Query("select id from tbl_plan where Title=@p0", title).Rows[0][0].ToString();
        }

        private static JObject Listed(string logname, string sattime, string title)
        {
            // sattime selects one day, and the plan appears on the days it covers. FirstOrDefault
            // gives null when the title is absent, which the tests use to show that a plan is
            // hidden.
            return JArray.Parse(Site.Get("handle/plan.ashx?action=list&logname=" + logname + "&sattime=" + sattime))
                .Cast<JObject>().FirstOrDefault(p => (string)p["Title"] == title);
        }

        [Fact]
        public void AddedPlanIsListedWithNamesAndLabels()
        {
            string a = User("张三"), b = User("李四"), title = Site.Unique("plan");
            Add(title, a, a + "," + b);
            // A new plan is stored with State 1, which lists as 计划中, and with a submit time of the
            // moment of posting.
            Assert.Equal(1L, Site.Query("select count(*) from tbl_plan where Title=@p0 and State=1 and SubmitTime>now()-interval 1 minute", title).Rows[0][0]);
            JObject plan = Listed(a, "2031-05-11", title);
            // ExecuteMan carries user names in form order while ExecuteManid keeps the lognames;
            // the logname field carries the submitter's name rather than a logname.
            Assert.Equal("张三,李四", (string)plan["ExecuteMan"]);
            Assert.Equal(a + "," + b, (string)plan["ExecuteManid"]);
            Assert.Equal(new[] { "重要", "计划中", "会议", "张三" }, new[] { (string)plan["Level"], (string)plan["State"], (string)plan["Type"], (string)plan["logname"] });
            // The day after the plan ends gives no entry.
            Assert.Null(Listed(a, "2031-05-13", title));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void ListShowsOthersPlansOnlyWithSelectPower(int power, bool seen)
        {
            string title = Site.Unique("plan");
            Add(title, User("甲"));
            // Both users share enterprise 1, and only plantaskselectpower 1 lets the second user
            // see the first user's plan.
            Assert.Equal(seen, Listed(User("乙", power), "2031-05-10", title) != null);
        }

        [Fact]
        public void PlansAreHiddenFromOtherEnterprisesAndFromNoLogname()
        {
            string title = Site.Unique("plan");
            Add(title, User("甲"));
            // Even with select power, a user of enterprise 2 does not see a plan from enterprise
            // 1.
            Assert.Null(Listed(User("乙", 1, 2), "2031-05-10", title));
            // Without a logname, neither the list nor the date list shows anything.
            Assert.DoesNotContain(title, Site.Get("handle/plan.ashx?action=list&sattime=2031-05-10"));
            Assert.Equal("[]", Site.Get("handle/plan.ashx?action=getplandatelist&yymm=2031-05"));
        }

        [Fact]
        public void DateListGivesEachDayOfTheMonthsPlans()
        {
            string a = User("张三");
            Add(Site.Unique("plan"), a);
            // Each day from start to end inside the requested month appears once and in order; the
            // following month is empty.
            Assert.Equal("[\"2031-05-10\",\"2031-05-11\",\"2031-05-12\"]", Site.Get("handle/plan.ashx?action=getplandatelist&logname=" + a + "&yymm=2031-05"));
            Assert.Equal("[]", Site.Get("handle/plan.ashx?action=getplandatelist&logname=" + a + "&yymm=2031-06"));
        }

        [Fact]
        public void DateListKeepsAPlanEndingLateOnTheMonthsLastDay()
        {
            string a = User("张三");
            Site.Exec("insert into tbl_plan(Title,SubmitName,StartTime,EndTime,SubmitTime) values('p',@p0,'2031-05-30 09:00:00','2031-05-31 17:00:00',now())", a);
            // Ending at 17:00 on the month's last day still marks that day, so the time of day
            // does not drop it.
            Assert.Equal("[\"2031-05-30\",\"2031-05-31\"]", Site.Get("handle/plan.ashx?action=getplandatelist&logname=" + a + "&yymm=2031-05"));
        }

        [Fact]
        public void DateListMarksTheMonthsDaysOfAPlanAcrossIt()
        {
            string a = User("张三");
            Site.Exec("insert into tbl_plan(Title,SubmitName,StartTime,EndTime,SubmitTime) values('p',@p0,'2031-04-30 09:00:00','2031-06-01 17:00:00',now())", a);
            // A plan running from the last day of the previous month to the first of the next
            // marks all 31 days and nothing outside the month.
            Assert.Equal(Enumerable.Range(1, 31).Select(d => "2031-05-" + d.ToString("00")),
                JArray.Parse(Site.Get("handle/plan.ashx?action=getplandatelist&logname=" + a + "&yymm=2031-05")).Select(d => (string)d));
        }

        [Fact]
        public void EditChangesThePlan()
        {
            string a = User("张三"), title = Site.Unique("plan"), id = Add(title, a);
            Dictionary<string, string> form = Form(title + "e", a, "");
            // Edit finds the plan by the id field; the same form is posted with a new title and
            // Level.
            form["id"] = id;
            form["Level"] = "1";
            Assert.Equal("ok", Site.Post("handle/plan.ashx?action=edit", form));
            // The plan is found under its new title, so edit replaces the title as well as the
            // level.
            Assert.Equal("普通", (string)Listed(a, "2031-05-11", title + "e")["Level"]);
        }

        [Fact]
        public void EditKeepsTheStateOfAFinishedPlan()
        {
            string a = User("张三"), title = Site.Unique("plan"), id = Add(title, a);
            // end with state=2 finishes the plan, and the edit that follows must not reset its
            // State to 1.
            Assert.Equal("ok", Site.Get("handle/plan.ashx?action=end&state=2&ids=" + id));
            Dictionary<string, string> form = Form(title, a, "");
            form["id"] = id;
            Assert.Equal("ok", Site.Post("handle/plan.ashx?action=edit", form));
            Assert.Equal("已完成", (string)Listed(a, "2031-05-11", title)["State"]);
        }

        [Fact]
        public void EndFinishesAPlanOnce()
        {
            string a = User("张三"), title = Site.Unique("plan"), id = Add(title, a);
            Assert.Equal("ok", Site.Get("handle/plan.ashx?action=end&state=2&ids=" + id));
            // A second end on a finished plan answers no and leaves it finished.
            Assert.Equal("no", Site.Get("handle/plan.ashx?action=end&state=2&ids=" + id));
            Assert.Equal("已完成", (string)Listed(a, "2031-05-11", title)["State"]);
        }

        [Fact]
        public void DeleteRemovesThePlan()
        {
            string a = User("张三"), title = Site.Unique("plan"), id = Add(title, a);
            Assert.Equal("ok", Site.Get("handle/plan.ashx?action=delete&logname=" + a + "&id=" + id));
            Assert.Null(Listed(a, "2031-05-11", title));
            // Deleting an id that is already gone answers no.
            Assert.Equal("no", Site.Get("handle/plan.ashx?action=delete&logname=" + a + "&id=" + id));
        }

        [Fact]
        public void OthersCannotEditOrDeleteAPlan()
        {
            // b's select power lets b see a's plan but not change it: edit and delete answer no,
            // and the plan stays listed for a.
            string a = User("张三"), b = User("李四", 1), title = Site.Unique("plan"), id = Add(title, a);
            Dictionary<string, string> form = Form(title + "e", b, "");
            form["id"] = id;
            Assert.Equal("no", Site.Post("handle/plan.ashx?action=edit", form));
            Assert.Equal("no", Site.Get("handle/plan.ashx?action=delete&logname=" + b + "&id=" + id));
            Assert.NotNull(Listed(a, "2031-05-11", title));
        }

        [Fact]
        public void NoActionIsRefused()
        {
            // A request with no action returns this plain message instead of JSON.
            Assert.Equal("action parameter not null", Site.Get("handle/plan.ashx"));
        }
    }
}
