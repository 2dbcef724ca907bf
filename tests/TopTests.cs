// CFTopManup over Top.Api to the platform's peer: coupon claims, buyer tags, sold trades and
// recent coupon numbers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using FTopIntf;
using Xunit;

public class TopTests : InTempFolder
{
    /// <summary>
    /// Coupon 1 is enabled and coupon 2 disabled. Tests replace this reply to produce errors.
    /// </summary>
    string activities = "{\"promotion_activity_get_response\":{\"activitys\":{\"activity\":[{\"coupon_id\":1,\"status\":\"enabled\"},{\"coupon_id\":2,\"status\":\"disabled\"}]}}}";
    /// <summary>
    /// When set, detailError replaces every coupon-detail reply.
    /// </summary>
    string detailError;
    /// <summary>
    /// These are the coupon numbers claimed so far, served in order as paged details.
    /// </summary>
    List<long> claims = new List<long>();
    /// <summary>
    /// This holds the form of the last request, so tests can check the parameters sent.
    /// </summary>
    NameValueCollection last;
    CFTopManup top;

    public TopTests()
    {
        // Every request to the web peer is answered by Api from its posted form.
        Page = (url, form) => { last = form; return Api(form); };
        top = NewTop();
    }

    static CFTopManup NewTop()
    {
        // The app key 21 in the container URL comes back as app_key in requests.
        CFTopManup top = new CFTopManup("shop1", "secret", "http://127.0.0.1/container?appkey=21", "http://127.0.0.1/authorize", "http://127.0.0.1/router/rest");
        top.SessionKey = "session";
        top.gStrLK = "";
        top.getBuyerInfo();
        return top;
    }

    // Coupon details and sold trades are paged from 1; there are 60 trades in all.
    string Api(NameValueCollection f)
    {
        JavaScriptSerializer js = new JavaScriptSerializer();
        // A missing page_size or page_no parses as 0.
        int size = int.Parse(f["page_size"] ?? "0"), page = int.Parse(f["page_no"] ?? "0");
        switch (f["method"])
        {
            case "taobao.promotion.activity.get":
                return activities;
            case "taobao.promotion.coupons.get":
                return "{\"promotion_coupons_get_response\":{\"coupons\":{\"coupon\":[{\"end_time\":\"2030-01-31 23:59:59\"}]}}}";
            case "taobao.promotion.coupondetail.get":
                // A page skips (page-1)*size claims. With size 20, page 2 gives claims 21 to 40.
                // The nick is "buyer" plus the number mod 100, so 20000000026 becomes buyer26.
                return detailError ?? js.Serialize(new { promotion_coupondetail_get_response = new { total_results = claims.Count, coupon_details = new { coupon_detail =
                    claims.Skip((page - 1) * size).Take(size).Select(n => new { coupon_number = n, buyer_nick = "buyer" + n % 100, channel = "taobao", state = "unused" }) } } });
            default:
                // With size 40, page 1 gives trades 1 to 40 with has_next true, and page 2 gives
                // min(40, 20) = 20 trades, 41 to 60, with has_next false. Trade ids are 4000000000
                // plus the index.
                return js.Serialize(new { trades_sold_get_response = new { has_next = page * size < 60, trades = new { trade =
                    Enumerable.Range((page - 1) * size + 1, Math.Min(size, 60 - (page - 1) * size)).Select(i => new { buyer_nick = "b" + i, created = "2026-12-18 10:00:00", tid = 4000000000L + i, modified = "2026-12-18 11:00:00" }) } } });
        }
    }

    static long[] Stored()
    {
        // Coupon numbers are read back as longs, in ascending order.
        return Sql("yhq.mdb", "select coupon_number from tyhq order by coupon_number").Rows.Cast<DataRow>().Select(r => (long)r[0]).ToArray();
    }

    [Fact]
    public void QryAllYhq_RecordsTotalsFirst_ThenStoresNewClaimsWithBuyerTags()
    {
        // The columns are nick, trade count, visit count and tag. getBuyerInfo is called again so
        // the new row is loaded.
        Sql("yhq.mdb", "insert into buyerInfo values('buyer2', 2, 5, 'vip', '')");
        top.getBuyerInfo();
        claims.Add(20000000001L);
        bool isFirst = true;
        // The first pass only records totals per enabled coupon and stores nothing, so lastTotal
        // holds just coupon 1. It also clears isFirst.
        top.qryAllYhq(ref isFirst);
        Assert.False(isFirst);
        Assert.Equal("21", last["app_key"]);
        Assert.Equal(new[] { 1L }, top.lastTotal.Keys);
        Assert.Empty(Stored());

        claims.Add(20000000002L);
        top.qryAllYhq(ref isFirst);
        // Only claims past the recorded total are stored. Each claim's buyer tag is appended to
        // gStrLK.
        Assert.Equal(new[] { 20000000002L }, Stored());
        Assert.Equal("buyer2:【老顾客|vip|交易2次|访问5次】\r\n", top.gStrLK);

        // The trigger makes every insert fail. The error text must reach the thrown message, and
        // once the trigger is dropped the next call still stores claim 3.
        Sql("yhq.mdb", "create trigger busy before insert on tyhq begin select raise(abort, 'database is locked'); end");
        claims.Add(20000000003L);
        Assert.Contains("database is locked", Assert.Throws<Exception>(() => top.qryAllYhq(ref isFirst)).Message);
        Sql("yhq.mdb", "drop trigger busy");
        top.qryAllYhq(ref isFirst);
        Assert.Equal(new[] { 20000000002L, 20000000003L }, Stored());
    }

    [Fact]
    public void QryAllYhq_ReadsOnFromThePageOfTheOldTotal_StoringEachCouponOnce()
    {
        for (long n = 1; n <= 25; n++)
            claims.Add(20000000000L + n);
        bool isFirst = true;
        top.qryAllYhq(ref isFirst);
        // Claim 27 is stored in advance, and 26 arrives twice. The call is expected to store 26,
        // 27 and 28 once each, list only 26 and 28 in gStrLK and record a total of 29.
        Sql("yhq.mdb", "insert into tyhq(coupon_number, buyer_nick) values(20000000027, 'earlier')");
        claims.AddRange(new[] { 20000000026L, 20000000027L, 20000000026L, 20000000028L });
        top.qryAllYhq(ref isFirst);
        Assert.Equal(new[] { 20000000026L, 20000000027L, 20000000028L }, Stored());
        Assert.Equal("buyer26:\r\nbuyer28:\r\n", top.gStrLK);
        Assert.Equal(29, top.lastTotal[1]);
    }

    [Fact]
    public void QryAllYhq_WithoutEnabledActivity_OrOnAnErrorReply_Throws()
    {
        bool isFirst = true;
        activities = "{\"error_response\":{\"msg\":\"该店铺没有订购优惠券服务\"}}";
        // An error reply or the lack of an enabled activity gives the subscription message. Other
        // error messages are passed through as they are.
        Assert.Contains("你还没有订购优惠券服务", Assert.Throws<Exception>(() => top.qryAllYhq(ref isFirst)).Message);
        activities = "{\"promotion_activity_get_response\":{\"activitys\":{\"activity\":[{\"coupon_id\":2,\"status\":\"disabled\"}]}}}";
        Assert.Contains("你还没有订购优惠券服务", Assert.Throws<Exception>(() => top.qryAllYhq(ref isFirst)).Message);
        activities = "{\"error_response\":{\"msg\":\"session expired\"}}";
        Assert.Contains("session expired", Assert.Throws<Exception>(() => top.qryAllYhq(ref isFirst)).Message);
        activities = "{\"promotion_activity_get_response\":{\"activitys\":{\"activity\":[{\"coupon_id\":1,\"status\":\"enabled\"}]}}}";
        detailError = "{\"error_response\":{\"msg\":\"coupon busy\"}}";
        Assert.Contains("coupon busy", Assert.Throws<Exception>(() => top.qryAllYhq(ref isFirst)).Message);
    }

    [Fact]
    public void GetBuyerInfo_TagsBuyersByTradesAndVisits()
    {
        // From these rows, trades above zero give the regular-buyer tag with the buyer's own tag
        // and both counts. Three visits, one visit and no visits each give their own label.
        Sql("yhq.mdb", "insert into buyerInfo values('vip', 2, 5, 'vip', ''), ('often', 0, 3, '', ''), ('sometimes', 0, 1, null, ''), ('new', 0, 0, '', '')");
        Assert.Equal(4, top.getBuyerInfo().Rows.Count);
        Assert.Equal("【老顾客|vip|交易2次|访问5次】", top.buyerInfo["vip"]);
        Assert.Equal("【常光顾的顾客|访问3次】", top.buyerInfo["often"]);
        Assert.Equal("【偶尔光顾的顾客|访问1次】", top.buyerInfo["sometimes"]);
        Assert.Equal("【第一次光顾的顾客|】", top.buyerInfo["new"]);
    }

    [Fact]
    public void UptTradesSold_StoresEveryPageOnce_AcrossCalls()
    {
        // The request carries start_created and a field list. Two calls on this client and one on
        // a new client must still leave each of the 60 trades stored once, with trade_id as text.
        top.UptTradesSold("2026-12-18 00:00:00", "2026-12-19 00:00:00");
        Assert.Equal("2026-12-18 00:00:00", last["start_created"]);
        Assert.Equal("buyer_nick,created,tid,modified,", last["fields"]);
        top.UptTradesSold("2026-12-18 00:00:00", "2026-12-19 00:00:00");
        NewTop().UptTradesSold("2026-12-18 00:00:00", "2026-12-19 00:00:00");
        DataRow counts = Sql("yhq.mdb", "select count(*), count(distinct trade_id), max(trade_id) from trade_his").Rows[0];
        Assert.Equal(new object[] { 60L, 60L, "4000000060" }, counts.ItemArray);
    }

    [Fact]
    public void GetCouponNumber_GivesTheLast16Days()
    {
        // One coupon is 15 days old and one 17. Only the first falls within the 16 days, and the
        // string overload puts it into gListCN.
        Sql("yhq.mdb", "insert into tyhq(coupon_number, rtime) values(30000000001, datetime('now', 'localtime', '-15 days')), (30000000002, datetime('now', 'localtime', '-17 days'))");
        Assert.Equal(new object[] { 30000000001L }, top.getCouponNumber().Rows.Cast<DataRow>().Select(r => r[0]));
        top.getCouponNumber("");
        Assert.Equal(new[] { 30000000001L }, top.gListCN);
    }
}
