/*
 * Stand-in server for what the program talks to and can't be had here, on 127.0.0.1 only:
 * - the service, on TCP port 6100 (the ServicePort setting): 9100 login and password change,
 *   9200 visit records, and 8400 pushed to a user's earlier connection when that user logs in
 *   again. Each message is a line, the JSON array of rows of strings. The paid flag is always
 *   False: this stands in for billing, and answers unpaid.
 * - HTTP on port 80: the shop's search.htm and item.htm pages and the IP-location page ip.asp, in
 *   GB2312, and the shop platform's API at /router/rest.
 * Every answer is computed from the request and the files of the data folder (stubs/data, or the
 * folder given), read anew on each request:
 *   accounts.txt  user, password, Md5Code, AppID, AppSecret, deadline, shop home page
 *   visits.txt    shop nick, time, then 8200 URL nick flag IP guid | 8201 nick | 8300 guid nick
 *   items.txt     item id, title, picture
 *   ipranges.txt  first IP, last IP, location
 *   top.txt       activity coupon_id status end_time | coupon coupon_id coupon_number buyer_nick
 *                 channel state | trade tid buyer_nick created modified
 * with tabs between the columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

class Server
{
    const int PageSize = 4;
    static string dir;
    static JavaScriptSerializer js = new JavaScriptSerializer();
    static Dictionary<string, StreamWriter> online = new Dictionary<string, StreamWriter>();
    static Random random = new Random();

    static void Main(string[] args)
    {
        dir = args.Length > 0 ? args[0] : "stubs/data";
        TcpListener tcp = new TcpListener(IPAddress.Loopback, 6100);
        tcp.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = tcp.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }).Start();
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:80/");
        http.Start();
        Console.WriteLine("stand-in server: service on 127.0.0.1:6100, web on 127.0.0.1:80, data in " + dir);
        while (true)
        {
            HttpListenerContext context = http.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Web(context));
        }
    }

    static List<string[]> Lines(string name)
    {
        return File.ReadAllLines(Path.Combine(dir, name)).Where(l => l.Trim() != "").Select(l => l.Split('\t')).ToList();
    }

    // The service: each request is one row.
    static void Serve(TcpClient client)
    {
        StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
        StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
        writer.AutoFlush = true;
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            string[] req = ((object[])((object[])js.DeserializeObject(line))[0]).Select(c => (string)c ?? "").ToArray();
            Send(writer, req[0] == "9100" ? Login(req, writer) : req[0] == "9200" ? Visits(req) : new List<string[]>());
        }
    }

    static void Send(StreamWriter writer, List<string[]> rows)
    {
        if (rows.Count == 0)
            return;
        int width = rows.Max(r => r.Length);
        lock (writer)
            writer.WriteLine(js.Serialize(rows.Select(r => Enumerable.Range(0, width).Select(j => j < r.Length ? r[j] ?? "" : "").ToArray())));
    }

    // 9100 user [password change-flag new-password confirmation]; the user alone is the old way.
    static List<string[]> Login(string[] req, StreamWriter writer)
    {
        List<string[]> accounts = Lines("accounts.txt");
        string[] acc = accounts.FirstOrDefault(a => a[0] == req[1]);
        if (acc == null || (req.Length > 2 && acc[1] != req[2]))
            return new List<string[]> { new[] { "8100", "用户名或密码错误", "" } };
        string changed = "0";
        if (req.Length > 3 && req[3] == "1")
        {
            if (req[4] == "" || req[4] != req[5])
                return new List<string[]> { new[] { "8100", "两次输入的新密码不一致", "-3" } };
            acc[1] = req[4];
            File.WriteAllLines(Path.Combine(dir, "accounts.txt"), accounts.Select(a => string.Join("\t", a)));
            changed = "1";
        }
        lock (online)
        {
            StreamWriter earlier;
            if (online.TryGetValue(acc[0], out earlier) && earlier != writer)
                Send(earlier, new List<string[]> { new[] { "8400" } });
            online[acc[0]] = writer;
        }
        return new List<string[]> { new[] { "8100", "", acc[2], acc[3], acc[4], acc[5], "False", random.Next(1000, 10000).ToString(), acc[6], changed } };
    }

    // 9200 shop-nick date: the visits of that shop after the date.
    static List<string[]> Visits(string[] req)
    {
        if (!Lines("accounts.txt").Any(a => a[0] == req[1]))
            return new List<string[]> { new[] { "8200", "没有这个店铺：" + req[1] } };
        DateTime since = DateTime.Parse(req[2]);
        List<string[]> rows = new List<string[]>();
        foreach (string[] v in Lines("visits.txt").Where(v => v[0] == req[1] && DateTime.Parse(v[1]) > since))
        {
            if (v[2] == "8200")
            {
                string[] row = new string[14];
                row[0] = v[2];
                row[2] = v[3];
                row[5] = v[4];
                row[6] = v[5];
                row[7] = v[1];
                row[9] = v[6];
                row[13] = v[7];
                rows.Add(row);
            }
            else
                rows.Add(new[] { v[2], "" }.Concat(v.Skip(3)).ToArray());
        }
        return rows;
    }

    static void Web(HttpListenerContext context)
    {
        HttpListenerRequest req = context.Request;
        string body = null;
        Encoding encoding = Encoding.GetEncoding("GB2312");
        try
        {
            string host = "http://" + req.Url.Authority + "/";
            switch (req.Url.AbsolutePath)
            {
                case "/search.htm":
                    body = Search(host, int.Parse(req.QueryString["pageNo"] ?? "1"));
                    break;
                case "/item.htm":
                    string[] item = Lines("items.txt").FirstOrDefault(i => i[0] == req.QueryString["id"]);
                    if (item != null)
                        body = "<html><head><title>" + item[1] + "</title></head><body>\n<a href=\"" + host + "\">店铺首页</a>\n"
                            + "<img id=\"J_ImgBooth\" data-src=\"" + item[2] + "\" />\n</body></html>";
                    break;
                case "/ip.asp":
                    uint ip = IpNumber(req.QueryString["ip"]);
                    string[] range = Lines("ipranges.txt").FirstOrDefault(r => IpNumber(r[0]) <= ip && ip <= IpNumber(r[1]));
                    body = "<html><body><ul><li>您查询的IP：" + req.QueryString["ip"] + "</li>"
                        + (range == null ? "" : "<li>本站数据：" + range[2] + "</li>") + "</ul></body></html>";
                    break;
                case "/router/rest":
                    encoding = Encoding.UTF8;
                    body = Api(HttpUtility.ParseQueryString(new StreamReader(req.InputStream).ReadToEnd()));
                    break;
            }
        }
        catch (Exception e)
        {
            body = js.Serialize(new { error_response = new { code = 15, msg = e.Message } });
        }
        context.Response.StatusCode = body == null ? 404 : 200;
        context.Response.ContentType = "text/html; charset=" + encoding.WebName;
        byte[] bytes = encoding.GetBytes(body ?? "not found");
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static uint IpNumber(string ip)
    {
        return BitConverter.ToUInt32(IPAddress.Parse(ip).GetAddressBytes().Reverse().ToArray(), 0);
    }

    // Page N of the items, one item a line.
    static string Search(string host, int page)
    {
        List<string[]> items = Lines("items.txt");
        StringBuilder html = new StringBuilder("<html><body>\n<span class=\"page-info\">" + page + "/" + (items.Count + PageSize - 1) / PageSize + "</span>\n");
        foreach (string[] i in items.Skip((page - 1) * PageSize).Take(PageSize))
            html.Append("<a href=\"" + host + "item.htm?id=" + i[0] + "\" class=\"item\"><img alt=\"" + i[1] + "\" lazyload=\"" + i[2] + "\" /></a>\n");
        return html.Append("</body></html>").ToString();
    }

    static string Api(NameValueCollection form)
    {
        List<string[]> data = Lines("top.txt");
        List<string[]> activities = data.Where(d => d[0] == "activity").ToList();
        object reply;
        switch (form["method"])
        {
            case "taobao.promotion.activity.get":
                if (activities.Count == 0)
                    throw new Exception("该店铺没有订购优惠券服务");
                reply = new { promotion_activity_get_response = new { activitys = new { activity =
                    activities.Select(a => new { coupon_id = int.Parse(a[1]), status = a[2] }) } } };
                break;
            case "taobao.promotion.coupons.get":
                string[] act = activities.First(a => a[1] == form["coupon_id"]);
                reply = new { promotion_coupons_get_response = new { coupons = new { coupon = new[] {
                    new { coupon_id = int.Parse(act[1]), end_time = act[3] } } } } };
                break;
            case "taobao.promotion.coupondetail.get":
                // Pages from 1: page p holds the claims (p-1)*size+1 to p*size.
                List<string[]> claims = data.Where(d => d[0] == "coupon" && d[1] == form["coupon_id"]).ToList();
                int size = int.Parse(form["page_size"]);
                reply = new { promotion_coupondetail_get_response = new { total_results = claims.Count, coupon_details = new { coupon_detail =
                    claims.Skip((int.Parse(form["page_no"]) - 1) * size).Take(size).Select(c => new { coupon_number = long.Parse(c[2]), buyer_nick = c[3], channel = c[4], state = c[5] }) } } };
                break;
            case "taobao.trades.sold.get":
                // Trades created in [start_created, end_created), pages from 1, with the fields asked for.
                List<string[]> trades = data.Where(d => d[0] == "trade" && DateTime.Parse(d[3]) >= DateTime.Parse(form["start_created"])
                    && DateTime.Parse(d[3]) < DateTime.Parse(form["end_created"])).ToList();
                int pageSize = int.Parse(form["page_size"]), pageNo = int.Parse(form["page_no"]);
                string[] fields = form["fields"].Split(',');
                reply = new { trades_sold_get_response = new { total_results = trades.Count, has_next = pageNo * pageSize < trades.Count, trades = new { trade =
                    trades.Skip((pageNo - 1) * pageSize).Take(pageSize).Select(t => new Dictionary<string, object> {
                        { "tid", long.Parse(t[1]) }, { "buyer_nick", t[2] }, { "created", t[3] }, { "modified", t[4] } }
                        .Where(f => fields.Contains(f.Key)).ToDictionary(f => f.Key, f => f.Value)) } } };
                break;
            default:
                throw new Exception("无效的方法：" + form["method"]);
        }
        return js.Serialize(reply);
    }
}
