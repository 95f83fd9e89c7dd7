/*
 * Checks the order handler handle/NewOrder.ashx, which reads, approves and returns orders kept in
 * three template tables selected by the which parameter. Order writes a signing process with a
 * number of levels, a template and an order row pointing at both; Row reads a column of an order
 * back from the "one" tables. The tests trace how approval moves jibie and state, and what the
 * handler answers when the order, its process or its id is missing or invalid.
 */
using Xunit;

namespace ALVENEX.Tests
{
    public class NewOrderTests
    {
        /// <summary>An order of template kind ("one", "two", "four") under a process of level levels; returns its id.</summary>
        private static long Order(string kind, int qianshentype, int jibie, int levels)
        {
            // The process's Level is the number of approval levels; the order's qianshen points at
            // this row.
            long proc = Site.Exec("insert into tbl_sign_proc(Level) values(@p0)", levels);
            long mould = Site.Exec("insert into tbl_orderouta" + kind + "moulds(name,moudlename) values('order',@p0)", Site.Unique("mould"));
            // Every order starts with state 0; the returned value is the order row's id.
            return Site.Exec("insert into tbl_orderouta" + kind + "moulds_datas(fid,qianshentype,qianshen,jibie,state) values(@p0,@p1,@p2,@p3,0)", mould, qianshentype, proc, jibie);
        }

        private static string Row(long id, string column)
        {
            // Reads only the "one" tables, so only orders of that kind can be checked with it.
            return Site.Query("select " + column + " from tbl_orderoutaonemoulds_datas where id=@p0", id).Rows[0][0].ToString();
        }

        [Theory]
        [InlineData("1", "one")]
        [InlineData("2", "two")]
        [InlineData("4", "four")]
        public void GetAAnswersTheOrderWithItsTemplate(string which, string kind)
        {
            long id = Order(kind, 0, 0, 2);
            string mould = Site.Query("select moudlename from tbl_orderouta" + kind + "moulds m join tbl_orderouta" + kind + "moulds_datas d on d.fid=m.id where d.id=@p0", id).Rows[0][0].ToString();
            // which 1, 2 and 4 select the one, two and four tables.
            string answer = Site.Get("handle/NewOrder.ashx?type=getA&which=" + which + "&id=" + id);
            // The answer is a JSON array whose first object starts with the id, written as a
            // string.
            Assert.StartsWith("[{\"id\":\"" + id + "\"", answer);
            Assert.Contains("\"md_moudlename\":\"" + mould + "\"", answer);
        }

        [Theory]
        [InlineData(0, 0, 3, "1", "0")]
        [InlineData(0, 2, 3, "3", "0")]
        [InlineData(0, 3, 3, "3", "6")]
        [InlineData(1, 0, 3, "0", "6")]
        public void AgreenAMovesToTheNextLevelAndFinishesAtTheLast(int qianshentype, int jibie, int levels, string newJibie, string newState)
        {
            // With qianshentype 0 approval raises jibie by one, and at jibie equal to the
            // process's Level it leaves jibie and sets state 6, so 0 goes to 1 and 2 to 3 with
            // state 0, while 3 of 3 finishes. With qianshentype 1 jibie goes to 0 and state to 6
            // at once.
            long id = Order("one", qianshentype, jibie, levels);
            Assert.Equal("签审成功", Site.Get("handle/NewOrder.ashx?type=AgreenA&which=1&id=" + id));
            Assert.Equal(newJibie, Row(id, "jibie"));
            Assert.Equal(newState, Row(id, "state"));
        }

        [Fact]
        public void NoAReturnsTheOrder()
        {
            long id = Order("one", 0, 1, 3);
            Assert.Equal("退回成功", Site.Get("handle/NewOrder.ashx?type=NoA&which=1&id=" + id));
            // A returned order has state 4.
            Assert.Equal("4", Row(id, "state"));
        }

        [Fact]
        public void AgreenAOfAMissingOrderOrProcessFails()
        {
            long id = Order("one", 0, 1, 3);
            // The order's process is removed first, then the order itself, and both calls must
            // fail.
            Site.Exec("delete from tbl_sign_proc where id=(select qianshen from tbl_orderoutaonemoulds_datas where id=@p0)", id);
            Assert.Equal("签审失败", Site.Get("handle/NewOrder.ashx?type=AgreenA&which=1&id=" + id));
            // A failed approval leaves jibie and state as they were.
            Assert.Equal("1", Row(id, "jibie"));
            Assert.Equal("0", Row(id, "state"));
            Site.Exec("delete from tbl_orderoutaonemoulds_datas where id=@p0", id);
            Assert.Equal("签审失败", Site.Get("handle/NewOrder.ashx?type=AgreenA&which=1&id=" + id));
        }

        [Theory]
        [InlineData("AgreenA", "签审失败")]
        [InlineData("NoA", "退回失败")]
        public void ANonNumericIdFails(string type, string answer)
        {
            // An id that is not a number gives each command's failure answer.
            Assert.Equal(answer, Site.Get("handle/NewOrder.ashx?type=" + type + "&which=1&id=1x"));
        }
    }
}
