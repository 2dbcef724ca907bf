// TBClient over ClientBase to the service's peer: login, visit records and the title cache.
using System;
using System.Data;
using System.IO;
using Xunit;

public class ServiceTests : InTempFolder
{
    /// <summary>
    /// This is a sample 8100 login reply. Index 3 is AppID, 4 the secret, 5 the deadline, 6 the
    /// paid flag, 8 the home page and 9 the password-change result. "False" at index 6 gives isHF
    /// -1, and "True" gives 1.
    /// </summary>
    static readonly string[] Paid8100 = { "8100", "", "md5", "21", "secret", "2027-12-31", "False", "4711", "http://127.0.0.1/", "0" };
    /// <summary>
    /// Every test gets its own peer, whose client is connected over loopback to a port the system
    /// picks.
    /// </summary>
    ServicePeer peer = new ServicePeer();

    public ServiceTests()
    {
        // GetGoodsIdnTitle loads the stored item titles into the client.
        // TitleCache_IsUsedWithoutFetchingThePage shows that a title stored earlier is then used
        // without a page request.
        peer.Client.GetGoodsIdnTitle();
        Page = (url, form) =>
            url == "/item.htm?id=7" ? "<title>羊毛围巾</title><a href=\"http://127.0.0.1/\">店铺</a>"
            : url == "/item.htm?id=9" ? "<title>别家的货</title>"
            : url == "/ip.asp?ip=1.2.3.4" ? "<li>本站数据：上海市</li>" : null;
    }

    static string[] Visit(string url, string nick, string flag, string guid)
    {
        // These are the fields of an 8200 visit reply: index 2 is the visited URL, 5 the buyer
        // nick, 6 the guid flag, 7 the creation time, 9 the IP and 13 the guid.
        return new[] { "8200", "", url, "", "", nick, flag, "2026-12-18 10:00:00", "", "1.2.3.4", "", "", "", guid };
    }

    static string[,] Row(string[] cells)
    {
        // HandleData takes a matrix of replies, so one reply becomes a 1×n matrix.
        string[,] matrix = new string[1, cells.Length];
        for (int j = 0; j < cells.Length; j++)
            matrix[0, j] = cells[j];
        return matrix;
    }

    static DataTable Visits()
    {
        // The client keeps its visits in yhqClient.mdb inside the test's folder.
        return Sql("yhqClient.mdb", "select * from visitRecord");
    }

    [Fact]
    public void Login_FillsUserInfo()
    {
        peer.Client.Login("shop1", "pw", "", "", "0");
        // The login request carries code 9100, the user, the password, the change flag and the new
        // password twice. With no change, the last two are empty.
        Assert.Equal(new object[] { "9100", "shop1", "pw", "0", "", "" }, peer.Receive());
        peer.Send(Paid8100);
        // Replies are handled away from the test thread, so the test polls until isHF leaves its
        // starting value of 0.
        WaitFor(() => peer.Client.userInfo.isHF != 0);
        Assert.Equal(-1, peer.Client.userInfo.isHF);
        Assert.Equal("secret", peer.Client.userInfo.AppSecret);
        Assert.Equal(new DateTime(2027, 12, 31), peer.Client.userInfo.deadLine);
        Assert.Equal("http://127.0.0.1/", peer.Client.userInfo.homePage);
    }

    [Fact]
    public void LoginOld_SendsUserAlone()
    {
        peer.Client.LoginOld("shop1");
        Assert.Equal(new object[] { "9100", "shop1" }, peer.Receive());
        peer.Send(Paid8100);
        WaitFor(() => peer.Client.userInfo.AppID == "21");
    }

    [Fact]
    public void Login_ChangingPassword_SendsFlagAndNewPasswords()
    {
        peer.Client.Login("shop1", "old", "new", "new", "1");
        Assert.Equal(new object[] { "9100", "shop1", "old", "1", "new", "new" }, peer.Receive());
        string[] changed = (string[])Paid8100.Clone();
        changed[9] = "1";
        peer.Send(changed);
        // The change result at index 9 of the reply ends up in isChgPwdOK.
        WaitFor(() => peer.Client.userInfo.isChgPwdOK == "1");
    }

    [Fact]
    public void Login_RefusedOrBadChange_OrPaid()
    {
        StringWriter console = new StringWriter();
        Console.SetOut(console);
        peer.Client.Login("shop1", "bad", "", "", "0");
        // A three-field reply with a message at index 1 is a refusal. It sets isHF to -2, prints
        // the message to the console and leaves isChgPwdOK null.
        peer.Send(new[] { "8100", "用户名或密码错误", "" });
        WaitFor(() => peer.Client.userInfo.isHF == -2);
        WaitFor(() => console.ToString().Contains("用户名或密码错误"));
        Assert.Null(peer.Client.userInfo.isChgPwdOK);

        peer.Client.Login("shop1", "pw", "a", "b", "1");
        // "-3" in the third field marks a failed password change, giving isChgPwdOK "E" while isHF
        // stays -2.
        peer.Send(new[] { "8100", "两次输入的新密码不一致", "-3" });
        WaitFor(() => peer.Client.userInfo.isChgPwdOK == "E");
        Assert.Equal(-2, peer.Client.userInfo.isHF);

        peer.Client.Login("shop1", "pw", "", "", "0");
        string[] paid = (string[])Paid8100.Clone();
        paid[6] = "True";
        peer.Send(paid);
        WaitFor(() => peer.Client.userInfo.isHF == 1);
    }

    [Fact]
    public void LoggedInElsewhere_Disconnects()
    {
        peer.Client.Login("shop1", "pw", "", "", "0");
        peer.Send(Paid8100);
        WaitFor(() => peer.Client.userInfo.isHF == -1);
        // A bare 8400 reply ends the session and sets isHF back to -2.
        peer.Send(new[] { "8400" });
        WaitFor(() => peer.Client.userInfo.isHF == -2);
    }

    [Fact]
    public void GetVR_StoresVisitsWithTitleAndCity_AndAsksFromTheNewest()
    {
        peer.Client.userInfo.homePage = "http://127.0.0.1/";
        peer.Client.GetVR("shop1");
        object[] req = peer.Receive();
        // Only the code and nick are checked here. Index 2 carries the time the client asks from.
        Assert.Equal(new object[] { "9200", "shop1" }, new[] { req[0], req[1] });
        peer.Send(Visit("http://127.0.0.1/item.htm?id=7", "buyer1", "255", "g1"));
        WaitFor(() => Visits().Rows.Count == 1);
        DataRow row = Visits().Rows[0];
        Assert.Equal("羊毛围巾", row["preUrlTitle"]);
        Assert.Equal("上海市", row["buyer_city"]);
        Assert.Equal("buyer1", row["buyer_nick"]);
        Assert.True(peer.Client.haveNewData);
        // visitMsg gains the nick and a CRLF for each visit that has a nick.
        Assert.Equal("buyer1\r\n", peer.Client.visitMsg);
        Assert.Equal("羊毛围巾", Sql("yhqClient.mdb", "select goodsTitle from goodsInfo where goodsID='7'").Rows[0][0]);

        peer.Client.GetVR("shop1");
        // The second request asks from the createDate of the newest stored visit.
        Assert.Equal(row["createDate"], DateTime.Parse((string)peer.Receive()[2]));
        // No WAL file may be left beside the database once the visit is stored.
        Assert.False(File.Exists("yhqClient.mdb-wal"));
    }

    [Fact]
    public void NickRows_AddAnEmptyGuidVisitOrNameTheGuidsVisits()
    {
        TaobaoNetwork.TBClient tb = peer.Client;
        tb.userInfo.homePage = "http://127.0.0.1/";
        // An 8201 reply with only a nick is stored with guid flag 253, title 首页 and the home page
        // as its URL.
        tb.HandleData(new[,] { { "8201", "", "buyer2" } });
        DataRow row = Visits().Rows[0];
        Assert.Equal("253", row["guidFlag"]);
        Assert.Equal("首页", row["preUrlTitle"]);
        Assert.Equal("http://127.0.0.1/", row["preUrl"]);

        tb.HandleData(Row(Visit("http://127.0.0.1/", "", "0", "g3")));
        // An 8300 reply names all stored visits of guid g3 with buyer3, and buyer3 is added to
        // visitMsg.
        tb.HandleData(new[,] { { "8300", "", "g3", "buyer3" } });
        Assert.Equal("buyer3", Sql("yhqClient.mdb", "select buyer_nick from visitRecord where buyer_guid='g3'").Rows[0][0]);
        Assert.Equal("buyer2\r\nbuyer3\r\n", tb.visitMsg);
        Assert.False(File.Exists("yhqClient.mdb-wal"));

        // An 8201 reply with only two fields is expected to throw.
        Assert.Throws<Exception>(() => tb.HandleData(new[,] { { "8201", "没有这个店铺" } }));
    }

    [Fact]
    public void Visits_ShopPagesKept_OtherSitesDropped()
    {
        peer.Client.userInfo.homePage = "http://127.0.0.1/";
        // The index page on the shop's host is kept as 首页. The other host is dropped, and item 9's
        // page has no link to the shop, so it is dropped too.
        foreach (string url in new[] { "http://127.0.0.1/index.htm", "http://127.0.0.2/list.htm", "http://127.0.0.1/item.htm?id=9" })
            peer.Client.HandleData(Row(Visit(url, "buyer4", "255", "g4")));
        DataTable visits = Visits();
        Assert.Equal(1, visits.Rows.Count);
        Assert.Equal("首页", visits.Rows[0]["preUrlTitle"]);
    }

    [Fact]
    public void TitleCache_IsUsedWithoutFetchingThePage()
    {
        peer.Client.InsertGoodsIdnTitle("8", "早先存的标题");
        ServicePeer later = new ServicePeer();
        later.Client.GetGoodsIdnTitle();
        later.Client.userInfo.homePage = "http://127.0.0.1/";
        later.Client.HandleData(Row(Visit("http://127.0.0.1/item.htm?id=8", "buyer5", "255", "g5")));
        Assert.Equal("早先存的标题", Visits().Rows[0]["preUrlTitle"]);
        // The only request counted is the IP lookup. A fetch of item 8 would have made two.
        Assert.Equal(1, Requests);
    }
}
