/*
 * Seeds users and their rows directly, then checks two handlers. getSpamOrSm's getsm answers with
 * numbers for a user's Logintype and state. totalcount gives per-type counts of recent rows,
 * leaving out older rows and other users' rows.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    public class StateCountTests
    {
        [Theory]
        [InlineData(0, 1, "1,1")]
        [InlineData(1, 0, "2,3")]
        [InlineData(0, 0, "1,3")]
        [InlineData(2, 2, "2,2")]
        public void LoginTypeAndState(int logintype, int state, string expected)
        {
            string logname = Site.Unique("sm");
            Site.Exec("insert into tbl_user(logname,name,Logintype,state) values(@p0,'n',@p1,@p2)", logname, logintype, state);
            // In the cases shown, the second number is 3 for state 0 and equal to the state for 1
            // and 2, and the first number is 1 for Logintype 0 and 2 for Logintype 1 or 2.
            Assert.Equal(expected, Site.Get("handle/getSpamOrSm.ashx?type=getsm&logname=" + logname));
        }

        [Fact]
        public void EmptyLognameGivesNothing()
        {
            // An empty logname answers an empty string.
            Assert.Equal("", Site.Get("handle/getSpamOrSm.ashx?type=getsm&logname="));
        }

        [Fact]
        public void CountsOfTheUsersRowsOfTheLastThreeDays()
        {
            string logname = Site.Unique("tc"), other = Site.Unique("tc");
            // The numeric id is kept because the sign-task rows name the user by id in
            // SignUserIds, not by logname.
            long id = Site.Exec("insert into tbl_user(logname,name) values(@p0,'n')", logname);
            // Rows 2 days old fall inside the counted window, and rows 3 days old fall outside it.
            string d = "now()-interval 2 day", old = "now()-interval 3 day";
            // report is 2: the row whose AuditUserId is a list containing the logname and the
            // 2-day-old row count, while the status 1 row, the old row and the other user's row do
            // not.
            Site.Exec("insert into tbl_report_main(AuditUserId,Status,createdate) values(concat('1,',@p0),2,now()),(@p0,2," + d + "),(@p0,1,now()),(@p0,2," + old + "),(@p1,2,now())", logname, other);
            // signtotal 6 matches the recent rows with status 0 or 1. EvectionApply 2 covers both
            // 出差申请 rows and serviceorder 3 the three 服务工单 rows. Only one of the recent 请假条 rows,
            // with statuses 2 and 3, counts as holiday. The row for id+100000 is not counted.
            Site.Exec("insert into tbl_sign_task(TaskName,TaskStatus,SignUserIds,CreateTime) values('请假条',2,@p0,now()),('出差申请',0,@p0,now()),('出差申请',1,@p0," + d + "),"
                + "('服务工单',1,@p0,now()),('服务工单',1,@p0,now()),('服务工单',1,@p0,now()),('请假条',3,@p0,now()),('请假条',1,@p0," + old + "),('其他',1,@p0,now()),('请假条',1,@p1,now())", id, id + 100000);
            // plan counts only this user's recent State 1 row.
            Site.Exec("insert into tbl_plan(Title,State,SubmitName,SubmitTime) values('p',1,@p0,now()),('p',2,@p0,now()),('p',1,@p0," + old + "),('p',1,@p1,now())", logname, other);
            // email is 3: of the four recent unread EmailType 0 rows, which differ only in Mark,
            // three are counted, while the read, type 1 and old rows are not.
            Site.Exec("insert into tbl_emaillist(LogName,IsRead,EmailType,Mark,logDate) values(@p0,0,0,0,now()),(@p0,0,0,1,now()),(@p0,0,0,1,now()),(@p0,1,0,0,now()),(@p0,0,1,0,now()),(@p0,0,0,2,now()),(@p0,0,0,0," + old + ")", logname);
            JArray rows = JArray.Parse(Site.Get("handle/totalcount.ashx?logname=" + logname));
            // The rows come back in this fixed order of type names.
            Assert.Equal("report:2 signtotal:6 holiday:1 EvectionApply:2 serviceorder:3 plan:1 email:3", string.Join(" ", rows.Select(r => r["typename"] + ":" + r["counts"])));
        }
    }
}
