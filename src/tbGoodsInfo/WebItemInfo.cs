/*
 * Reads shop web pages and pulls product data out of them with regular expressions. GetPageSource
 * downloads a page as GB2312 text and returns "" when no response is obtained, while GetDomain and
 * GetItemid cut the host and the numeric item id out of a URL. GetAllItem builds a search URL from
 * a domain, reads the page count and collects unique items from every page. The GetOneItem
 * overloads read a single product page; the two-argument form first checks that the page mentions
 * the shop's domain.
 */
using System;
using System.Text;
using System.Web;
using System.Collections;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
namespace tbGoodsInfo
{
    class ItemInfo
    {
        public string id;
        public string title;
        public string pic;
        public ItemInfo()
        {
        }
    }

    class GetWebItemInfo
    {
        public string GetPageSource(string URL, WebProxy proxy = null)
        {
            Uri objUri = new Uri(URL);
            HttpWebRequest hwReq = (HttpWebRequest)WebRequest.Create(objUri);
            if (hwReq == null) Console.WriteLine("hwReq == null");
            if (proxy != null) hwReq.Proxy = proxy;

            HttpWebResponse hwResp;
            try
            {
                // Connection failures and non-success statuses both throw here and come back as
                // "", which callers treat as an empty page; an invalid URL throws earlier, from
                // new Uri.
                hwResp = (HttpWebResponse)hwReq.GetResponse();
            }
            catch
            {
                Console.WriteLine("无法连接！");
                return "";
            }
            hwReq.Method = "Get";
            hwReq.KeepAlive = false;

            // The response is always decoded as GB2312, whatever encoding the server declares.
            using StreamReader readerReceive = new StreamReader(hwResp.GetResponseStream(), Encoding.GetEncoding("GB2312"));

            return readerReceive.ReadToEnd();
        }

        public int GetPageCount(string html)
        {
            string regex = @"<span class=""page-info"">(\d*)/(\d*)</span>";
            Regex r = new Regex(regex, RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(html);
            if (m.Count != 0)
            {
                // Returns the total from a "3/12" page-info span, here 12; when no span is found
                // the result is 0.
                return int.Parse(m[0].Groups[2].Value);
            }
            return 0;
        }

        public string GetDomain(string url)
        {
            string regex = @"[a-zA-Z0-9][-a-zA-Z0-9]{0,62}(\.[a-zA-Z0-9][-a-zA-Z0-9]{0,62})+\.?";
            Regex r = new Regex(regex, RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(url);
            if (m.Count != 0)
            {
                return m[0].Value;
            }
            return "";
        }

        public string GetItemid(string url)
        {
            // Takes the first "id=" followed by digits anywhere in the URL, so "?userid=5&id=7"
            // yields "5".
            Regex r = new Regex(@"id=(\d+)");
            MatchCollection m = r.Matches(url);
            if (m.Count != 0)
                return m[0].Groups[1].Value;
            return "";
        }

        public ArrayList GetAllItem(string url)
        {
            int total_results = 0;

            //截取域名
            url = GetDomain(url);
            if (url == "")
                return null;
            // Returns null when there is no domain, and an empty list when no page count is found.
            url = "http://" + url + "/search.htm";


            //默认为http
            string html = GetPageSource(url);
            total_results = GetPageCount(html);

            ItemInfo item;
            ArrayList itemArray = new ArrayList();
            string itemIDList = ":";
            for (int i = 1; i <= total_results; i++)
            {

                html = GetPageSource(url + "?pageNo=" + i.ToString());
                string regex = "<a href=\"(.*?)\" .*?>\\s*<img alt=\"(.*?)\".*?lazyload=\"(.*?)\".*>";

                Regex r = new Regex(regex, RegexOptions.IgnoreCase);
                MatchCollection m = r.Matches(html);
                for (int j = 0; j < m.Count; j++)
                {
                    item = new ItemInfo();
                    item.id = GetItemid(m[j].Groups[1].Value);
                    item.title = m[j].Groups[2].Value;
                    item.pic = m[j].Groups[3].Value;
                    // itemIDList holds ids between colons, such as ":12:34:", so searching for
                    // ":34:" finds a repeat; items with no id all share "" and only the first is
                    // kept.
                    if (itemIDList.IndexOf(":" + item.id + ":") == -1)
                    {
                        itemIDList = itemIDList + item.id + ":";
                        itemArray.Add(item);
                    }
                }
            }
            return itemArray;
        }




        public ItemInfo GetOneItem(string url)
        {
            ItemInfo item = new ItemInfo();
            string html = GetPageSource(url);

            //title
            string regex = @"<title>(.*?)</title>";
            Regex r = new Regex(regex, RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(html);
            if (m.Count != 0)
                item.title = m[0].Groups[1].Value;

            //pic
            regex = "<img id=\"J_ImgBooth\" data-src=\"(.*?)\".*?>";
            r = new Regex(regex, RegexOptions.IgnoreCase);
            m = r.Matches(html);
            if (m.Count != 0)
                item.pic = m[0].Groups[1].Value;

            //itemid
            item.id = GetItemid(url);
            return item;
        }

        //测试一个url是不是本店内，搜索的时候判断网站是不是为同一个。
        public ItemInfo GetOneItem(string url,string homePage)
        {
            ItemInfo item = new ItemInfo();
            homePage = GetDomain(homePage);
            //判断是从哪个网站搜索的
            string html = GetPageSource(url);
            // With an empty domain IndexOf returns 0 and the check passes; otherwise a failed
            // fetch returns "", which fails the check and marks the item with id "0".
            if (html.IndexOf(homePage) == -1)
            {
                item.id = "0";
                item.title = "";
                return item;
            }
            //title
            string regex = @"<title>(.*?)</title>";
            Regex r = new Regex(regex, RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(html);
            if (m.Count != 0)
                item.title = m[0].Groups[1].Value;

            //pic
            regex = "<img id=\"J_ImgBooth\" data-src=\"(.*?)\".*?>";
            r = new Regex(regex, RegexOptions.IgnoreCase);
            m = r.Matches(html);
            if (m.Count != 0)
                item.pic = m[0].Groups[1].Value;

            //itemid
            item.id = GetItemid(url);
            return item;
        }
    }
}
