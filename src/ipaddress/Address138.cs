/*
 * Looks up where an IP address is: reads the IP-location page for that IP, at the address set in
 * IpLocationUrl, and returns the location that the page gives, or "" when it gives none.
 */
using System.Text.RegularExpressions;
using FtbwwClient.Properties;

namespace ipaddress
{
    class Address138
    {
        private tbGoodsInfo.GetWebItemInfo wii = new tbGoodsInfo.GetWebItemInfo();

        public string GetIPAdress(string ip)
        {
            string html = wii.GetPageSource(Settings.Default.IpLocationUrl + ip);
            Match m = Regex.Match(html, "<li>本站数据：(.*?)</li>");
            return m.Groups[1].Value;
        }
    }
}
