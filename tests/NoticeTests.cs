using Xunit;

namespace ALVENEX.Tests
{
    public class NoticeTests
    {
        [Fact]
        public void NoticeByIdAnswersItsContent()
        {
            long id = Site.Exec("insert into tbl_notice(notice_name,notice_content,send_man,send_time,active_day) values('n',@p0,'nobody',now(),3)", "会议通知");
            Assert.Equal("会议通知", Site.Get("handle/notice.ashx?type=2&id=" + id));
        }
    }
}
