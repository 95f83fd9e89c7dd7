/*
 * Tests for the call-type handlers, which answer in flat mode (calltypeunion 0) or linked mode (1)
 * according to one global setting. Each test builds its own types under a unique prefix with Type,
 * sets the mode with Union, and parses the handler's text or JSON. The class's single collection
 * keeps these tests from overlapping on that setting.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    /// <summary>phoneType.ashx and phoneTypenew.ashx; they read the global tbl_callinset.calltypeunion,
    /// which these tests set and put back to the schema's 0, so they all stay in this one class (run one after another).</summary>
    [Collection("tbl_callinset")]
    public class CallTypeTests : System.IDisposable
    {
        private static void Union(int value)
        {
            Site.Exec("update tbl_callinset set calltypeunion=@p0", value);
        }

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so the mode
        /// returns to 0 after every test, passed or failed.
        /// </summary>
        public void Dispose()
        {
            Union(0);
        }

        private static long Type(string name, int level, long upper, int union, int sequence = 1)
        {
            // uppercalltypeid 0 marks a type with no parent; sequence sets its place within a
            // list.
            return Site.Exec("insert into tbl_calltype(calltype,calltypelevel,uppercalltypeid,uniontype,sequence) values(@p0,@p1,@p2,@p3,@p4)", name, level, upper, union, sequence);
        }

        private static string Names(string json)
        {
            return string.Join(",", JArray.Parse(json).Select(t => (string)t["calltype"]));
        }

        [Fact]
        public void RecordTypesAndLinkedTree()
        {
            string p = Site.Unique("ct");
            long l1 = Type(p + "A", 1, 0, 1);
            Type(p + "A1", 2, l1, 1, 1);
            long a2 = Type(p + "A2", 2, l1, 1, 2);
            Type(p + "X", 3, a2, 1, 1);
            Type(p + "Y", 3, a2, 1, 2);
            // The record names its level 1 and 2 types by name and leaves level 3 empty.
            long record = Site.Exec("insert into tbl_callrecord(calltype1,calltype2,calltype3) values(@p0,@p1,'')", p + "A", p + "A2");
            Union(1);
            string text = Site.Get("handle/phoneType.ashx?id=" + record);
            // The answer starts with the mode digit and the record's three types joined by '`',
            // with an empty type written as null; then come '*' and the lists.
            Assert.StartsWith("1" + p + "A`" + p + "A2`null*{", text);
            Assert.Contains("{" + p + "A1," + p + "A2}", text);
            // Level 3 is grouped per level-2 type. A1 has no children, so its group is {}, and
            // A2's group is {X,Y} in sequence order.
            Assert.Contains("{{}," + "{" + p + "X," + p + "Y}}", text);
        }

        /// <summary>The lists after the '*' of phoneType.ashx, "{..}-{..}-{..}", as JSON arrays: levels 1, 2, 3.</summary>
        private static JArray Levels(string text)
        {
            // For example, "*{A,B}-{{C}}" becomes "{A,B},{{C}}"; then every name is quoted and
            // braces become brackets: [["A","B"],[["C"]]]. A name holding '{', '}' or ',' would
            // split wrongly.
            string lists = text.Substring(text.IndexOf('*') + 1).Replace("}-{", "},{");
            return JArray.Parse("[" + Regex.Replace(lists, @"[^{},]+", "\"$0\"").Replace('{', '[').Replace('}', ']') + "]");
        }

        [Fact]
        public void LinkedLevelThreeGroupsFollowTheLevelOneTypes()
        {
            string p = Site.Unique("ct");
            Type(p + "E", 1, 0, 1, -1); // first, with no level-2 types
            long a = Type(p + "A", 1, 0, 1);
            Type(p + "C", 3, Type(p + "B", 2, a, 1), 1);
            long record = Site.Exec("insert into tbl_callrecord(calltype1,calltype2,calltype3) values('','','')");
            Union(1);
            JArray levels = Levels(Site.Get("handle/phoneType.ashx?id=" + record));
            // There is one level-3 group per level-1 type, in the same order, so E's group at
            // index 0 is empty and A's holds one group containing C.
            Assert.Equal(levels[0].Count(), levels[2].Count());
            Assert.Equal("[]", levels[2][0].ToString(Newtonsoft.Json.Formatting.None));
            int i = levels[0].Values<string>().ToList().IndexOf(p + "A");
            Assert.Equal("[[\"" + p + "C\"]]", levels[2][i].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void RecordTypesAndFlatLists()
        {
            string p = Site.Unique("ct");
            Type(p + "A", 1, 0, 0, 1);
            Type(p + "B", 1, 0, 0, 2);
            Type(p + "C", 2, 0, 0);
            Type(p + "D", 3, 0, 0);
            long record = Site.Exec("insert into tbl_callrecord(calltype1,calltype2,calltype3) values(@p0,'',@p1)", p + "A", p + "D");
            Union(0);
            string text = Site.Get("handle/phoneType.ashx?id=" + record);
            // In flat mode the lists have no inner braces, which [^{}]* requires, and the empty
            // level-2 type is written as null.
            Match m = Regex.Match(text, @"^0" + p + "A`null`" + p + @"D\*\{([^{}]*)\}-\{([^{}]*)\}-\{([^{}]*)\}$");
            Assert.True(m.Success, text);
            Assert.Contains(p + "B", m.Groups[1].Value);
            Assert.Contains(p + "C", m.Groups[2].Value);
            Assert.Contains(p + "D", m.Groups[3].Value);
        }

        [Theory]
        [InlineData("0", 0)]
        [InlineData("1", 1)]
        public void ListsGiveTheTypesOfTheirKind(string type, int union)
        {
            string p = Site.Unique("ct");
            Type(p + "in", 1, 0, union);
            Type(p + "out", 1, 0, 1 - union);
            // type 0 and 1 pick the flat and linked types by uniontype, so each call must show the
            // "in" type and not the other.
            string names = Names(Site.Get("handle/phoneTypenew.ashx?type=" + type));
            Assert.Contains(p + "in", names);
            Assert.DoesNotContain(p + "out", names);
        }

        [Fact]
        public void ChildrenOfAnUpperType()
        {
            string p = Site.Unique("ct");
            long l1 = Type(p + "A", 1, 0, 1);
            long c = Type(p + "B", 2, l1, 1);
            Type(p + "C", 3, c, 1);
            Assert.Equal(p + "B", Names(Site.Get("handle/phoneTypenew.ashx?type=2&uppercalltypeid=" + l1)));
            // A non-numeric upper id is answered with an empty array.
            Assert.Equal("[]", Site.Get("handle/phoneTypenew.ashx?type=2&uppercalltypeid=x"));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void UnionSetting(int union)
        {
            Union(union);
            // type=3 answers the mode itself, as a string inside a one-element array.
            Assert.Equal("[{\"calltypeunion\":\"" + union + "\"}]", Site.Get("handle/phoneTypenew.ashx?type=3"));
        }

        [Fact]
        public void LinkedChainOfTheChosenTypes()
        {
            string p = Site.Unique("ct");
            long l1 = Type(p + "1", 1, 0, 1);
            long l2 = Type(p + "2", 2, l1, 1);
            long l3 = Type(p + "3", 3, l2, 1);
            long l4 = Type(p + "4", 4, l3, 1);
            Type(p + "5", 5, l4, 1);
            Union(1);
            // Each chosen level is passed as "id-name". The answer's calltype1 offers entries
            // whose show value has that form, and each lower key lists the children of the choice
            // above it, down to level 5.
            JObject result = (JObject)JObject.Parse(Site.Get("handle/phoneTypenew.ashx?type=4&calltype1=" + l1 + "-" + p + "1&calltype2=" + l2 + "-" + p + "2&calltype3="
                + l3 + "-" + p + "3&calltype4=" + l4 + "-" + p + "4"))["result"];
            Assert.Contains(l1 + "-" + p + "1", result["calltype1"].Select(t => (string)t["show"]));
            Assert.Equal(new[] { p + "2", p + "3", p + "4", p + "5" }, new[] { "calltype2", "calltype3", "calltype4", "calltype5" }.Select(k => Names(result[k].ToString())));
        }

        [Theory]
        [InlineData("")]
        [InlineData("&calltype3=x-y")]
        public void LinkedChainWithoutLowerChoicesGivesEmptyLists(string query)
        {
            string p = Site.Unique("ct");
            long l1 = Type(p + "1", 1, 0, 1);
            Type(p + "2", 2, l1, 1);
            Union(1);
            JObject result = (JObject)JObject.Parse(Site.Get("handle/phoneTypenew.ashx?type=4&calltype1=" + l1 + "-" + p + "1" + query))["result"];
            Assert.Equal(p + "2", Names(result["calltype2"].ToString()));
            // Without a level-3 choice, or with one that matches no type, levels 4 and 5 are empty
            // while level 2 still follows calltype1.
            Assert.Equal("[][]", result["calltype4"].ToString(Newtonsoft.Json.Formatting.None) + result["calltype5"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void ChainInFlatModeGivesTheFlatList()
        {
            string p = Site.Unique("ct");
            Type(p + "f", 1, 0, 0);
            Union(0);
            // In flat mode, type=4 ignores any chain and answers the flat list.
            Assert.Contains(p + "f", Names(Site.Get("handle/phoneTypenew.ashx?type=4")));
        }
    }
}
