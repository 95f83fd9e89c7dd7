/*
 * Exercises the notice handler over HTTP against rows written straight into the database. A notice
 * fetched by id returns its content. The list for types 0 and 1 shows only notices that are still
 * active, with the sender shown by user name.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    public class NoticeTests
    {
        [Fact]
        public void NoticeByIdAnswersItsContent()
        {
            // The id passed to the type 2 request is the value Site.Exec returns for this insert.
            long id = Site.Exec("insert into tbl_notice(notice_name,notice_content,send_man,send_time,active_day) values('n',@p0,'nobody',now(),3)", "会议通知");
            Assert.Equal("会议通知", Site.Get("handle/notice.ashx?type=2&id=" + id));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void ListShowsActiveNoticesWithTheSendersName(string type)
        {
            string sender = Site.Unique("nu"), active = Site.Unique("n"), expired = Site.Unique("n");
            Site.Exec("insert into tbl_user(logname,name) values(@p0,'王五')", sender);
            // Both rows have active_day 3: the one sent 2 days ago is still inside that span,
            // while the one sent 4 days ago has lapsed and must not be listed.
            Site.Exec("insert into tbl_notice(notice_name,notice_content,send_man,send_time,active_day) values(@p0,'c',@p1,now()-interval 2 day,3),(@p2,'c',@p1,now()-interval 4 day,3)", active, sender, expired);
            JObject[] listed = JArray.Parse(Site.Get("handle/notice.ashx?type=" + type)).Cast<JObject>().ToArray();
            // send_man is stored as the logname but listed as the user's name from tbl_user.
            Assert.Equal("王五", (string)listed.Single(n => (string)n["notice_name"] == active)["send_man"]);
            Assert.DoesNotContain(listed, n => (string)n["notice_name"] == expired);
        }
    }
}
