// The shop's pages and the IP location, read from the web peer.
using System.Collections;
using tbGoodsInfo;
using Xunit;

public class WebTests : InTempFolder
{
    GetWebItemInfo wii = new GetWebItemInfo();

    static string Link(int id)
    {
        // Link builds an anchor of class item. The alt text gives the title and the lazyload path
        // gives the picture.
        return "<a href=\"http://127.0.0.1/item.htm?id=" + id + "\" class=\"item\"><img alt=\"商品" + id + "\" lazyload=\"/p" + id + ".jpg\" /></a>\n";
    }

    [Fact]
    public void GetAllItem_ReadsEveryPageOnce()
    {
        // The page-info span 1/2 gives two pages. Item 2 appears on both pages but must be listed
        // once.
        Page = (url, form) =>
            url == "/search.htm" ? "<span class=\"page-info\">1/2</span>"
            : url == "/search.htm?pageNo=1" ? Link(1) + Link(2)
            : url == "/search.htm?pageNo=2" ? Link(2) + Link(3) : null;
        ArrayList items = wii.GetAllItem("http://127.0.0.1/index.htm");
        Assert.Equal(new[] { "1", "2", "3" }, new[] { ((ItemInfo)items[0]).id, ((ItemInfo)items[1]).id, ((ItemInfo)items[2]).id });
        Assert.Equal("商品3", ((ItemInfo)items[2]).title);
        Assert.Equal("/p3.jpg", ((ItemInfo)items[2]).pic);
        // A URL with no domain gives null.
        Assert.Null(wii.GetAllItem("nodomain"));
    }

    [Fact]
    public void GetOneItem_ReadsThePage_OrRefusesAnotherShop()
    {
        Page = (url, form) => url == "/item.htm?id=5" ? "<title>羽绒马甲</title><img id=\"J_ImgBooth\" data-src=\"/m.jpg\" />" : null;
        ItemInfo item = wii.GetOneItem("http://127.0.0.1/item.htm?id=5");
        Assert.Equal(new[] { "5", "羽绒马甲", "/m.jpg" }, new[] { item.id, item.title, item.pic });
        // When a shop home page on another host is given, the item is refused with id "0" and an
        // empty title.
        item = wii.GetOneItem("http://127.0.0.1/item.htm?id=5", "http://myshop.example.com/");
        Assert.Equal(new[] { "0", "" }, new[] { item.id, item.title });
    }

    [Fact]
    public void Address138_GivesTheLocationOfTheIp()
    {
        // The location is the text after 本站数据： in its li element. When that element is absent, an
        // empty string is expected.
        Page = (url, form) => "<ul><li>您查询的IP：" + url + "</li>" + (url == "/ip.asp?ip=1.2.3.4" ? "<li>本站数据：广东省深圳市</li>" : "") + "</ul>";
        ipaddress.Address138 addr = new ipaddress.Address138();
        Assert.Equal("广东省深圳市", addr.GetIPAdress("1.2.3.4"));
        Assert.Equal("", addr.GetIPAdress("5.6.7.8"));
    }

    [Fact]
    public void UrlRules_PageCountDomainAndItemId()
    {
        // The page count is the number after the slash inside the page-info span. Without that
        // span it is 0.
        Assert.Equal(12, wii.GetPageCount("<span class=\"page-info\">3/12</span>"));
        Assert.Equal(0, wii.GetPageCount("<span>3/12</span>"));
        Assert.Equal("shop.example.com", wii.GetDomain("http://shop.example.com/search.htm"));
        Assert.Equal("", wii.GetDomain("localhost"));
        // The id is read from the id parameter even when other parameters come before it.
        Assert.Equal("123", wii.GetItemid("http://127.0.0.1/item.htm?spm=a&id=123"));
        Assert.Equal("", wii.GetItemid("http://127.0.0.1/index.htm"));
    }
}
