/*
 * Integration tests for the attendance handlers. Each test inserts its own department, user, rule,
 * shift and punches, calls Checkingin.ashx or uploadlocationdata.ashx over HTTP, and compares the
 * text or JSON answer. NewUser ties a user to its rule through a classid and a class type of the
 * form classid-month. NewPuncher adds an account and a shift on top of that. The one test that
 * changes the shared tbl_checktime row puts it back in a finally block.
 */
using System;
using System.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    /// <summary>Checkingin.ashx and uploadlocationdata.ashx on rows the tests insert.</summary>
    public class AttendanceTests
    {
        // A past Tuesday; every rule below is set for its month, 2024-03. The slot times are the
        // schema's single tbl_checktime row: slot 1 09:00-12:00, slot 2 13:00-18:00.
        const string Day = "2024-03-05";

        /// <summary>
        /// Each test gets its own department, so listings filtered by department see only that
        /// test's users. The tests use the value Site.Exec returns as the new row's id.
        /// </summary>
        static long NewDept()
        {
            return Site.Exec("insert into tbl_dept(DeptName) values(@p0)", Site.Unique("dept"));
        }

        /// <summary>A user in dept with a rule of check_type (30 min window, 5 min late/early allowed, slots 1 and 2, every day a working day) and punches "type@HH:mm" on Day.</summary>
        static string NewUser(int checkType, long dept, params string[] punches)
        {
            string logname = Site.Unique("att");
            // hash % 1000000000 lies strictly between -1e9 and 1e9, so Math.Abs cannot overflow,
            // and classid falls in 1000..1000000999. For example, a hash of -123456789 gives
            // 123457789.
            int classid = 1000 + Math.Abs(Guid.NewGuid().GetHashCode() % 1000000000);
            // Keys the rule row to this user and month, e.g. "123457789-2024-03". The refusal test
            // rebuilds the same key with concat(classid,'-2024-03').
            string classtype = classid + "-2024-03";
            Site.Exec("insert into tbl_user(logname,name,department,classid,ImageUrl) values(@p0,@p0,@p1,@p2,'img/a.png')", logname, dept, classid);
            Site.Exec("insert into tbl_check(class_type,check_type,check_ip,check_id,check_timeget,check_timeback,check_timego,check_method,check_range,Check_lnglat) values(@p0,@p1,0,0,30,5,5,1,500,'116.397128-39.916527')", classtype, checkType);
            // Every day entry is marked as a working day, and timeget '1|2|' puts slots 1 and 2 in
            // the shift.
            Site.Exec("insert into tbl_classset(classid,classtype,timetype,timeall,timeget) values(@p0,@p1,'2024-03',REPEAT('<option selected=\"selected\">班</option>-',186),'1|2|')", classid, classtype);
            foreach (string p in punches)
            {
                // "1@09:06" splits into attendtype 1 (clock-in) and attendtime "2024-03-05 09:06";
                // type 0 is a clock-out.
                Site.Exec("insert into tbl_attendinfo(logname,attendtype,attendtime) values(@p0,@p1,@p2)", logname, p.Split('@')[0], Day + " " + p.Split('@')[1]);
            }
            return logname;
        }

        static string Checkin(string logname)
        {
            // The answer is the day's late, early and miss counts joined by '-', e.g. "1-0-0".
            return Site.Get("handle/Checkingin.ashx?type=checkingin&date=" + Day + "&logname=" + logname);
        }

        [Fact]
        public void CheckinginCountsALateClockIn()
        {
            // 09:06 is six minutes after the 09:00 start, one minute past the five allowed; the
            // 18:00 clock-out ends slot 2 on time.
            Assert.Equal("1-0-0", Checkin(NewUser(1, NewDept(), "1@09:06", "0@18:00")));
        }

        // Early; clock-in alone on a past day (miss); late and early together (both); no punch
        // on a working day (absence), which counts nowhere.
        [Theory]
        [InlineData("1@08:55,0@17:50", "0-1-0")]
        [InlineData("1@08:55", "0-0-1")]
        [InlineData("1@09:06,0@17:50", "1-1-0")]
        [InlineData("", "0-0-0")]
        public void CheckinginTwoPunchRule(string punches, string expected)
        {
            // RemoveEmptyEntries turns the empty case into no punches. A plain Split would give
            // one empty punch, whose Split('@')[1] in NewUser has no second part.
            Assert.Equal(expected, Checkin(NewUser(1, NewDept(), punches.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))));
        }

        // Late in slot 2; slot 2 without its clock-out (miss); no punch at all (absence).
        [Theory]
        [InlineData("1@08:55,0@12:00,1@13:10,0@18:00", "1-0-0")]
        [InlineData("1@08:55,0@12:00,1@13:00", "0-0-1")]
        [InlineData("", "0-0-0")]
        public void CheckinginSeveralSlotsRule(string punches, string expected)
        {
            // Check type 0 judges each slot on its own. In the first row, 13:10 is ten minutes
            // late for slot 2 even though slot 1 is punctual.
            Assert.Equal(expected, Checkin(NewUser(0, NewDept(), punches.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))));
        }

        // Slot 2 ends at 23:50, so its 30 min window runs past midnight: late in slot 2.
        [Fact]
        public void CheckinginSlotWindowPastMidnight()
        {
            // The slot times are one shared row, so the change is undone in finally even when the
            // assertion fails. With the end at 23:50, the 30-minute window reaches 00:20 of the
            // next day.
            Site.Exec("update tbl_checktime set TimeTwoEnd='23:50:00'");
            try
            {
                Assert.Equal("1-0-0", Checkin(NewUser(0, NewDept(), "1@08:55", "0@12:00", "1@13:10", "0@23:50")));
            }
            finally
            {
                Site.Exec("update tbl_checktime set TimeTwoEnd='18:00:00'");
            }
        }

        [Theory]
        [InlineData("&logname=nobody", "0-0-0")]
        [InlineData("", "")]
        public void CheckinginUnknownOrMissingLogname(string query, string expected)
        {
            // An unknown logname counts nothing, while a request with no logname parameter at all
            // gets an empty body.
            Assert.Equal(expected, Site.Get("handle/Checkingin.ashx?type=checkingin&date=" + Day + query));
        }

        [Fact]
        public void CheckinginnewCountsStoredResults()
        {
            string date = DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd");
            string url = "handle/Checkingin.ashx?type=checkinginnew&date=" + date;
            // Other rows may already exist for this date, so the counts are read before and after
            // and only the differences are asserted.
            string[] before = Site.Get(url).Split('-');
            foreach (string status in new[] { "迟到", "迟到-早退", "缺卡" })
            {
                Site.Exec("insert into tbl_attenddaystatistics(logname,time,status) values(@p0,@p1,@p2)", Site.Unique("att"), date, status);
            }
            string[] after = Site.Get(url).Split('-');
            // The three statuses must add 2 to late and 1 each to early and miss. This means the
            // combined second status counts under both late and early.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { 0, 1, 2 }.Select(i => int.Parse(after[i]) - int.Parse(before[i])));
        }

        [Fact]
        public void CheckstateListsUsersInEachState()
        {
            long dept = NewDept();
            string deptName = Site.Query("select DeptName from tbl_dept where id=@p0", dept).Rows[0][0].ToString();
            // Late, early, miss, and late and early together (listed under late and early).
            string[] users = { NewUser(1, dept, "1@09:06", "0@18:00"), NewUser(1, dept, "1@08:55", "0@17:50"), NewUser(0, dept, "1@08:55"), NewUser(1, dept, "1@09:06", "0@17:50") };
            for (int sta = 0; sta < 3; sta++)
            {
                // sta 0, 1 and 2 ask for the late, early and miss lists; entries have the form
                // "logname-deptname-img/a.png" and are joined by '%'.
                string[] listed = Site.Get("handle/Checkingin.ashx?type=checkstate&date=" + Day + "&sta=" + sta).Split('%');
                for (int u = 0; u < 4; u++)
                {
                    // User u must be listed exactly when u equals sta, or when u is the
                    // late-and-early user 3 and sta is 0 or 1. For sta 1 that means users 1 and 3
                    // only.
                    Assert.Equal(u == sta || (u == 3 && sta < 2), Array.IndexOf(listed, users[u] + "-" + deptName + "-img/a.png") >= 0);
                }
            }
        }

        [Fact]
        public void CheckstatenewListsStoredResultsByDept()
        {
            long dept = NewDept(), other = NewDept();
            string late = NewUser(1, dept), both = NewUser(1, dept), elsewhere = NewUser(1, other);
            foreach (string[] row in new[] { new[] { late, "迟到" }, new[] { both, "迟到-早退" }, new[] { elsewhere, "迟到" } })
            {
                Site.Exec("insert into tbl_attenddaystatistics(logname,time,status) values(@p0,@p1,@p2)", row[0], Day, row[1]);
            }
            string url = "handle/Checkingin.ashx?type=checkstatenew&date=" + Day;
            // The expected names are sorted and compared in sequence, so the handler must list
            // them in that order. sta 0 holds both users of dept, sta 1 only the combined one, and
            // without dept the other department's user appears as well.
            Assert.Equal(new[] { late, both }.OrderBy(n => n), Names(Site.Get(url + "&sta=0&dept=" + dept)));
            Assert.Equal(new[] { both }, Names(Site.Get(url + "&sta=1&dept=" + dept)));
            Assert.Contains(elsewhere, Names(Site.Get(url + "&sta=0")));
        }

        static System.Collections.Generic.IEnumerable<string> Names(string json)
        {
            return Newtonsoft.Json.Linq.JArray.Parse(json).Select(r => (string)r["name"]);
        }

        /// <summary>An account and a user with a shift (tbl_classuer) in shiftMonth, under a GPS rule of 500 m around 39.916527,116.397128.</summary>
        static string[] NewPuncher(string shiftMonth)
        {
            string account = Site.Unique("acc");
            Site.Exec("insert into tbl_enterpriseu(Acount) values(@p0)", account);
            string logname = NewUser(1, NewDept());
            // The shift copies the user's classid from tbl_user and is set for shiftMonth, so any
            // month other than Day's leaves the punch without a shift.
            Site.Exec("insert into tbl_classuer(logname,UserID,classid,timetype,timeset) select logname,logname,classid,@p1,REPEAT('<option selected=\"selected\">班</option>-',31) from tbl_user where logname=@p0", logname, shiftMonth);
            return new[] { account, logname };
        }

        static string Upload(string account, string logname, string query)
        {
            // '~' separates date and time in both timestamps. Longitude equals the rule's, so only
            // the Latitude in the query moves the point.
            return Site.Get("handle/uploadlocationdata.ashx?name=" + account + "&logname=" + logname + "&Longitude=116.397128&LocationDate=" + Day + "~09:01:00&attendtime=" + Day + "~09:01:00" + query);
        }

        static int Punches(string logname)
        {
            return Site.Query("select * from tbl_attendinfo where logname=@p0", logname).Rows.Count;
        }

        [Fact]
        public void UploadClockInInsideRange()
        {
            string[] who = NewPuncher("2024-03");
            // 39.9166 is 0.000073 degrees from the rule's 39.916527, about 8 m at roughly 111 km
            // per degree, well inside 500 m. The punch keeps the uploaded time, and the location
            // row keeps SubType 1.
            Assert.Equal("[{\"result\":\"ok\"}]", Upload(who[0], who[1], "&subtype=1&Latitude=39.9166"));
            Assert.Equal(1, Site.Query("select * from tbl_attendinfo where logname=@p0 and attendtype=1 and attendtime=@p1", who[1], Day + " 09:01:00").Rows.Count);
            Assert.Equal("1", Site.Query("select SubType from tbl_location where logname=@p0", who[1]).Rows[0][0]);
        }

        [Theory]
        [InlineData("&subtype=3&networktype=wifi&Latitude=39.95", "2", 1)]
        [InlineData("&subtype=3&networktype=wifi", "2", 1)]
        [InlineData("&subtype=2&Latitude=39.95", "0", 0)]
        public void UploadWifiPunchAndHourlyLocation(string query, string locationType, int punches)
        {
            string[] who = NewPuncher("2024-03");
            Assert.Equal("[{\"result\":\"ok\"}]", Upload(who[0], who[1], query));
            // Subtype 3 over wifi stores location type 2 and a punch, even with no latitude or
            // with a point about 3.7 km off. Subtype 2 stores only a location of type 0.
            Assert.Equal(locationType, Site.Query("select LocationType from tbl_location where logname=@p0", who[1]).Rows[0][0]);
            Assert.Equal(punches, Punches(who[1]));
        }

        // A rule without the app's punch (check_method 2 or 5) refuses an in-range GPS or wifi punch.
        [Theory]
        [InlineData("&subtype=1")]
        [InlineData("&subtype=3&networktype=wifi")]
        public void UploadRefusedWithoutTheAppPunch(string query)
        {
            string[] who = NewPuncher("2024-03");
            // Only the check method of this user's rule changes; the rule is found through the
            // same classid-month key NewUser built.
            Site.Exec("update tbl_check set check_method=2 where class_type=(select concat(classid,'-2024-03') from tbl_user where logname=@p0)", who[1]);
            Assert.Equal("[{\"result\":\"没有开通APP打卡(GPS)权限\"}]", Upload(who[0], who[1], query + "&Latitude=39.9166"));
            Assert.Equal(0, Punches(who[1]));
        }

        // Out of range; no shift that month; an unknown account; no subtype (neither in nor out).
        [Theory]
        [InlineData("2024-03", "", "&subtype=1&Latitude=39.95", "[{\"result\":\"不在打卡范围内,距离打卡范围相差3188米\"}]")]
        [InlineData("2024-04", "", "&subtype=1&Latitude=39.9166", "[{\"result\":\"请先设置班次\"}]")]
        [InlineData("2024-03", "x", "&subtype=1&Latitude=39.9166", "[{\"result\":\"no\"}]")]
        [InlineData("2024-03", "", "&Latitude=39.9166", "[{\"result\":\"no\"}]")]
        public void UploadRefusedClockIn(string shiftMonth, string accountSuffix, string query, string expected)
        {
            // 39.95 lies 0.033473 degrees, about 3.7 km, north of the rule's point. The "x" suffix
            // names an account with no row.
            string[] who = NewPuncher(shiftMonth);
            Assert.Equal(expected, Upload(who[0] + accountSuffix, who[1], query));
            Assert.Equal(0, Punches(who[1]));
        }
    }
}
