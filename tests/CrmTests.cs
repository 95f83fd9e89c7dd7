/*
 * Tests for crmperson.ashx, whose type parameter picks the operation: customer lists and records,
 * avatars, cards, visitor types, users and call status. Every test makes its own enterprise id,
 * users and tbl_vistor rows, so rows from other tests never match its filters. Answers are read as
 * JSON or plain text, and the database is checked wherever a change or its absence is expected.
 * Save posts a full form, and the avatar tests check the file written under the web root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVENEX.Tests
{
    public class CrmTests
    {
        private const string Crm = "handle/crmperson.ashx?type=";

        private static int NewEnterId()
        {
            // Seeding from a Guid hash gives each call an unrelated id in 100000..int.MaxValue-1;
            // it serves as both enterprise and department id.
            return new Random(Guid.NewGuid().GetHashCode()).Next(100000, int.MaxValue);
        }

        private static string NewUser(int enterid, string name, string department = "0", int rights = 0, int functions = 0, string linManPower = "")
        {
            string logname = Site.Unique("crm");
            // rights takes a tbl_pos id and functions a bit set. In these tests 0x100 passes the
            // add check, 0x104 passes both add and edit, and 0 passes neither.
            Site.Exec("insert into tbl_user(logname,name,EnterID,department,rights,functions,LinManPower) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6)",
                logname, name, enterid, department, rights, functions, linManPower);
            return logname;
        }

        private static long NewVistor(int enterid, string name, string userid, int linkManProperty = 0)
        {
            // Vistorid is the highest existing value plus one, computed inside the same insert;
            // the return value is the new row's Id.
            return Site.Exec("insert into tbl_vistor(EnterID,Vistorid,name,Userid,LinkManProperty,addtime) select @p0,ifnull(max(Vistorid),0)+1,@p1,@p2,@p3,now() from tbl_vistor",
                enterid, name, userid, linkManProperty);
        }

        /// <summary>savevistor with every field the handler reads.</summary>
        private static string Save(int enterid, string logname, string id, string name, string userid, string linkmanproperty = "0")
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Every field the handler reads gets a value, empty unless set below, so none is
            // missing from the post.
            foreach (string key in "visitorid,ip,company,zhiwu,phone,phone1,call1,fax,fax1,email,qq,msn,postcode,industry,comkind,pepqty,custype,website,comaddress,explains,beforeuserid,avatar".Split(','))
            {
                form[key] = "";
            }
            // id "0" asks for a new customer; an existing Id asks for an edit.
            form["id"] = id;
            form["name"] = name;
            form["type1"] = "1";
            form["sex"] = "1";
            form["region"] = "上海";
            form["call"] = "13900000000";
            form["address"] = "南京路1号";
            form["linkmanproperty"] = linkmanproperty;
            form["userid"] = userid;
            form["addtime"] = "2026-01-02 10:00:00";
            form["enterid"] = enterid.ToString();
            form["logname"] = logname;
            return Site.Post(Crm + "savevistor", form);
        }

        [Theory]
        [InlineData("管理员", 0, "A,C,D", "0")]
        [InlineData("普通级", 4, "A,D", "1")]
        [InlineData("客服", 0, "A,B,C,D,E", "0")]
        public void CustomerListFollowsThePosition(string posName, int functions, string expected, string showNoPhone)
        {
            int enterid = NewEnterId();
            string dept = NewEnterId().ToString();
            long pos = Site.Exec("insert into tbl_pos(PosName) values(@p0)", posName);
            string viewer = NewUser(enterid, "viewer", dept, (int)pos, functions);
            string colleague = NewUser(enterid, "colleague", dept);
            string outsider = NewUser(enterid, "outsider", NewEnterId().ToString());
            // A belongs to the viewer, B to an outsider in another department, C and D to a
            // colleague in the same department (LinkManProperty 0 and 1), and E to nobody
            // (LinkManProperty 2).
            NewVistor(enterid, "A", viewer);
            NewVistor(enterid, "B", outsider);
            NewVistor(enterid, "C", colleague);
            NewVistor(enterid, "D", colleague, 1);
            NewVistor(enterid, "E", "0", 2);

            JArray list = JArray.Parse(Site.Get(Crm + "getCRMpeoplelist&enterid=" + enterid + "&logname=" + viewer));

            // In the first row the position sees its own and its department's customers but not B
            // or E. With functions 4, the second row sees only A and D. The third position sees
            // all five.
            Assert.Equal(expected, string.Join(",", list.Select(r => (string)r["name"]).OrderBy(n => n)));
            // Every row carries the same show_no_phonenumber flag, and it is "1" only for the
            // second row.
            Assert.All(list, r => Assert.Equal(showNoPhone, (string)r["show_no_phonenumber"]));
        }

        [Fact]
        public async Task AvatarUploadIsSavedUnderTheCustomerId()
        {
            // The unique value serves as the customer id, so the saved file name is that id plus
            // the uploaded file's extension.
            string vistorid = Site.Unique("9");
            using (HttpClient client = Site.NewClient())
            using (MultipartFormDataContent content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", "head.png");
                HttpResponseMessage response = await client.PostAsync(Crm + "addcrmavatar&vistorid=" + vistorid, content);
                string answer = await response.Content.ReadAsStringAsync();

                Assert.Equal("[{\"oldfileName\":\"head.png\",\"newfileName\":\"/img/virtorHead/" + vistorid + ".png\"}]", answer);
            }
            // Four levels up from the test output folder, then src/ALVENEX, is the web root where
            // the handler stores the file.
            string webroot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "ALVENEX");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(webroot, "img", "virtorHead", vistorid + ".png")));
        }

        [Theory]
        [InlineData("head.aspx")]
        [InlineData("head.svg")]
        public async Task AvatarUploadRefusesAFileThatIsNoPicture(string file)
        {
            string vistorid = Site.Unique("9");
            using (HttpClient client = Site.NewClient())
            using (MultipartFormDataContent content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", file);
                HttpResponseMessage response = await client.PostAsync(Crm + "addcrmavatar&vistorid=" + vistorid, content);
                // A file whose extension is not a picture type gets an empty answer, and no file
                // with that extension is written.
                Assert.Equal("", await response.Content.ReadAsStringAsync());
            }
            string webroot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "ALVENEX");
            Assert.False(File.Exists(Path.Combine(webroot, "img", "virtorHead", vistorid + Path.GetExtension(file))));
        }

        [Fact]
        public void AvatarUploadWithoutFileNamesNothing()
        {
            string answer = Site.Post(Crm + "addcrmavatar&vistorid=1", new Dictionary<string, string>());
            // With no file, both names are empty and the new name is only the folder, without the
            // vistorid.
            Assert.Equal("[{\"oldfileName\":\"\",\"newfileName\":\"/img/virtorHead/\"}]", answer);
        }

        [Fact]
        public void CardListHoldsTheCards()
        {
            // An empty insert takes every column's default; the returned id is the card_id the
            // list must contain.
            long card = Site.Exec("insert into tbl_card() values()");
            Assert.Contains(JArray.Parse(Site.Get(Crm + "getcard")), r => (string)r["card_id"] == card.ToString());
        }

        [Fact]
        public void CardNewListHoldsTheCards()
        {
            string card = Site.Unique("card");
            Site.Exec("insert into tbl_cardnew(card_name) values(@p0)", card);
            Assert.Contains(JArray.Parse(Site.Get(Crm + "getcardnew")), r => (string)r["card_name"] == card);
        }

        [Fact]
        public void CardNewNamesComeFromTheSecondCardRow()
        {
            // getcardnew1 reads the second row in id order (limit 1,1 skips one row and takes
            // one), so at least two rows must exist.
            while (Site.Query("select id from tbl_cardnew").Rows.Count < 2)
            {
                Site.Exec("insert into tbl_cardnew(card_name) values('')");
            }
            string logname = NewUser(0, "坐席甲");
            string other = Site.Unique("ext");
            // The names are joined by a full-width comma. The derived-table wrapper lets MySQL
            // select from the table it updates.
            Site.Exec("update tbl_cardnew set card_name=@p0 where id=(select id from (select id from tbl_cardnew order by id limit 1,1) t)", logname + "，" + other);

            // A name matching a user's logname comes back with that user's name as its text; a
            // name that matches nobody is its own text.
            Assert.Equal("[{\"value\":\"" + logname + "\",\"text\":\"坐席甲\"},{\"value\":\"" + other + "\",\"text\":\"" + other + "\"}]",
                Site.Get(Crm + "getcardnew1"));
        }

        [Fact]
        public void VisitorTypesOfTheEnterpriseInSequence()
        {
            int enterid = NewEnterId();
            // Two rows of this enterprise in reverse sequence, plus one row of the next enterprise
            // id, which must not appear.
            Site.Exec("insert into tbl_visitortype(enterid,sequence,typename) values(@p0,2,'B类'),(@p0,1,'A类'),(@p1,0,'他企')", enterid, enterid + 1);
            JArray list = JArray.Parse(Site.Get(Crm + "getvisitortype&enterid=" + enterid));
            // Rows come filtered by enterid and ordered by sequence, so sequence 1 comes before 2.
            Assert.Equal("A类,B类", string.Join(",", list.Select(r => (string)r["typename"])));
        }

        [Fact]
        public void UserListHoldsActiveUsersOnly()
        {
            string active = NewUser(0, "在职");
            string left = NewUser(0, "离职");
            // activestate 1 takes the user out of the list.
            Site.Exec("update tbl_user set activestate=1 where logname=@p0", left);
            JArray list = JArray.Parse(Site.Get(Crm + "getuser"));
            Assert.Contains(list, r => (string)r["logname"] == active && (string)r["name"] == "在职");
            Assert.DoesNotContain(list, r => (string)r["logname"] == left);
        }

        [Fact]
        public void SaveVistorAddsAndEditsTheCustomer()
        {
            int enterid = NewEnterId();
            string logname = NewUser(enterid, "坐席", functions: 0x104);
            string name = Site.Unique("客户");
            string answer = Save(enterid, logname, "0", name, logname);

            Assert.StartsWith("添加成功,", answer);
            // The answer is the success text, a comma and the new Vistorid, which is used to find
            // the row.
            long vistorid = long.Parse(answer.Substring("添加成功,".Length));
            System.Data.DataTable row = Site.Query("select Id,name,EnterID,VistorCity,Mobilephone,Userid,addtime from tbl_vistor where Vistorid=@p0", vistorid);
            Assert.Equal(name, row.Rows[0]["name"]);
            Assert.Equal(enterid, Convert.ToInt32(row.Rows[0]["EnterID"]));
            Assert.Equal("13900000000", row.Rows[0]["Mobilephone"]);
            // addtime is taken from the posted form, not from the clock.
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0), row.Rows[0]["addtime"]);

            string id = row.Rows[0]["Id"].ToString();
            // Editing by Id gives a different answer text and changes the stored name.
            Assert.Equal("保存成功", Save(enterid, logname, id, name + "改", logname));
            Assert.Equal(name + "改", Site.Query("select name from tbl_vistor where Id=@p0", id).Rows[0]["name"]);
        }

        [Theory]
        [InlineData("0", "你没有添加的权限")]
        [InlineData("1", "你没有编辑的权限")]
        public void SaveVistorRefusesAUserWithoutTheRight(string id, string refusal)
        {
            int enterid = NewEnterId();
            string logname = NewUser(enterid, "坐席");
            string name = Site.Unique("客户");
            // With functions 0, both the add (id "0") and the edit (id "1") are refused before
            // anything is written.
            Assert.Equal(refusal, Save(enterid, logname, id, name, logname));
            Assert.Equal(0, Site.Query("select Id from tbl_vistor where name=@p0", name).Rows.Count);
        }

        [Fact]
        public void SaveVistorRefusesAddingOwnCustomerWhenTheRuleSaysSo()
        {
            int enterid = NewEnterId();
            // 0x100 passes the add check, and a LinManPower starting with 1 forbids adding a
            // customer whose userid is the user's own logname.
            string logname = NewUser(enterid, "坐席", functions: 0x100, linManPower: "10000000000");
            string name = Site.Unique("客户");
            Assert.Equal("归属本人禁止添加", Save(enterid, logname, "0", name, logname));
            Assert.Equal(0, Site.Query("select Id from tbl_vistor where name=@p0", name).Rows.Count);
        }

        [Fact]
        public void VistorByIdAnswersTheCustomer()
        {
            int enterid = NewEnterId();
            string name = Site.Unique("客户");
            long id = NewVistor(enterid, name, "0");
            JArray list = JArray.Parse(Site.Get(Crm + "getvistorByid&id=" + id + "&logname=" + NewUser(enterid, "坐席")));
            Assert.Equal(name, (string)list.Single()["name"]);
            // A customer with no price data still shows FinalPrice with two decimals.
            Assert.Equal("0.00", (string)list.Single()["FinalPrice"]);
        }

        [Fact]
        public void VistorByIdAnswersNothingToAnotherEnterprise()
        {
            long id = NewVistor(NewEnterId(), Site.Unique("客户"), "0");
            // The customer belongs to one enterprise and the asking user to another, so the answer
            // is an empty array.
            Assert.Equal("[]", Site.Get(Crm + "getvistorByid&id=" + id + "&logname=" + NewUser(NewEnterId(), "坐席")));
        }

        [Theory]
        [InlineData("0", "未定坐席")]
        [InlineData(null, "坐席乙")]
        public void VistorByVisitoridNamesItsAgent(string userid, string kfname)
        {
            int enterid = NewEnterId();
            string logname = NewUser(enterid, "坐席乙");
            // userid "0" marks a customer with no agent and gets a fixed placeholder name.
            // Otherwise Kfname is the name of the user whose logname is stored.
            long id = NewVistor(enterid, Site.Unique("客户"), userid ?? logname);
            string vistorid = Site.Query("select Vistorid from tbl_vistor where Id=@p0", id).Rows[0][0].ToString();
            JArray list = JArray.Parse(Site.Get(Crm + "getvistorByvisitorid&visitorid=" + vistorid + "&logname=" + logname));
            Assert.Equal(id, (long)list[0]["id"]);
            Assert.Equal(kfname, (string)list[0]["Kfname"]);
        }

        [Fact]
        public void DeleteVistorRemovesTheCustomer()
        {
            int enterid = NewEnterId();
            string logname = NewUser(enterid, "坐席");
            long id = NewVistor(enterid, Site.Unique("客户"), logname);
            // An agent of the same enterprise deletes the row and gets the success text.
            Assert.Equal("删除成功!", Site.Get(Crm + "deletevistor&id=" + id + "&logname=" + logname + "&enterid=" + enterid));
            Assert.Equal(0, Site.Query("select Id from tbl_vistor where Id=@p0", id).Rows.Count);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteVistorNeedsAUserOfTheCustomersEnterprise(bool userOfAnother)
        {
            int enterid = NewEnterId(), other = NewEnterId();
            long id = NewVistor(enterid, Site.Unique("客户"), "0");
            // Either an unknown logname with the right enterid, or a real user of another
            // enterprise asking with that enterprise's id. Both fail, and the row stays.
            string logname = userOfAnother ? NewUser(other, "坐席") : Site.Unique("nobody");
            int asked = userOfAnother ? other : enterid;
            Assert.Equal("删除失败!", Site.Get(Crm + "deletevistor&id=" + id + "&logname=" + logname + "&enterid=" + asked));
            Assert.Equal(1, Site.Query("select Id from tbl_vistor where Id=@p0", id).Rows.Count);
        }

        [Fact]
        public void DeleteVistorRefusesOwnCustomerWhenTheRuleSaysSo()
        {
            int enterid = NewEnterId();
            // A LinManPower with 3 in its third place forbids deleting a customer that belongs to
            // the user.
            string logname = NewUser(enterid, "坐席", linManPower: "00300000000");
            long id = NewVistor(enterid, Site.Unique("客户"), logname);
            Assert.Equal("归属本人禁止删除!", Site.Get(Crm + "deletevistor&id=" + id + "&logname=" + logname + "&enterid=" + enterid));
            Assert.Equal(1, Site.Query("select Id from tbl_vistor where Id=@p0", id).Rows.Count);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void CallStatusNamesItsCallTypesById(int union)
        {
            string chanel = Site.Unique("ch");
            string logname = NewUser(0, "坐席");
            string t1 = Site.Unique("类一"), t2 = Site.Unique("类二");
            long flat1 = Site.Exec("insert into tbl_calltype(calltype,calltypelevel,uppercalltypeid,uniontype) values(@p0,1,0,0)", t1);
            long flat2 = Site.Exec("insert into tbl_calltype(calltype,calltypelevel,uppercalltypeid,uniontype) values(@p0,2,0,0)", t2);
            long linked1 = Site.Exec("insert into tbl_calltype(calltype,calltypelevel,uppercalltypeid,uniontype) values(@p0,1,0,1)", t1);
            // This linked level-2 row has the right name but an upper id that does not exist, so
            // linked mode must pick the row under linked1 instead.
            Site.Exec("insert into tbl_calltype(calltype,calltypelevel,uppercalltypeid,uniontype) values(@p0,2,@p1,1)", t2, linked1 + 1000000);
            long linked2 = Site.Exec("insert into tbl_calltype(calltype,calltypelevel,uppercalltypeid,uniontype) values(@p0,2,@p1,1)", t2, linked1);
            // calltype3 names no tbl_calltype row and must come back empty, while levels 1 and 2
            // come back as id-name.
            Site.Exec("insert into call_status(no,Remark,calltype1,calltype2,calltype3,Phone) values(@p0,'备注',@p1,@p2,'无此类','138')", chanel, t1, t2);
            Site.Exec("update tbl_callinset set calltypeunion=@p0", union);

            string answer = Site.Get(Crm + "getcall_statusBychanel&chanel=" + chanel + "&logname=" + logname);
            // The global mode is put back before any assertion, so a failing check does not leave
            // it changed for later tests.
            Site.Exec("update tbl_callinset set calltypeunion=0");
            JObject row = (JObject)JArray.Parse(answer)[0];

            Assert.Equal((union == 1 ? linked1 : flat1) + "-" + t1, (string)row["calltype1"]);
            Assert.Equal((union == 1 ? linked2 : flat2) + "-" + t2, (string)row["calltype2"]);
            Assert.Equal("", (string)row["calltype3"]);
            Assert.Equal("138", (string)row["Phone"]);
        }
    }
}
