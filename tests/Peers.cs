// The peers that the tests talk to: the service on a TCP port of 127.0.0.1, and the web on
// 127.0.0.1 port 80, where GetAllItem looks for the shop. Each test runs in a folder of its own,
// where the program makes its databases anew.
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using Mono.Data.Sqlite;
using TaobaoNetwork;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class InTempFolder
{
    // The web peer answers each request with Page(path and query, form), or 404 for null.
    public static Func<string, NameValueCollection, string> Page = (url, form) => null;
    public static int Requests;
    static HttpListener web;

    protected InTempFolder()
    {
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
        Page = (url, form) => null;
        Requests = 0;
        if (web != null)
            return;
        web = new HttpListener();
        web.Prefixes.Add("http://127.0.0.1:80/");
        web.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext c = web.GetContext();
                Requests++;
                string body = Page(c.Request.Url.PathAndQuery, HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd()));
                byte[] bytes = Encoding.GetEncoding(c.Request.HttpMethod == "POST" ? "UTF-8" : "GB2312").GetBytes(body ?? "");
                c.Response.StatusCode = body == null ? 404 : 200;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    public static DataTable Sql(string file, string sql)
    {
        using (SqliteConnection con = new SqliteConnection("Data Source=" + file + ";Journal Mode=WAL"))
        using (SqliteCommand cmd = new SqliteCommand(sql, con))
        {
            con.Open();
            DataTable table = new DataTable();
            table.Load(cmd.ExecuteReader());
            return table;
        }
    }
}

// The service's end of TBClient's connection: takes its requests and sends it replies.
class ServicePeer
{
    public TBClient Client = new TBClient();
    JavaScriptSerializer js = new JavaScriptSerializer();
    StreamReader reader;
    StreamWriter writer;

    public ServicePeer()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        NetworkStream stream = listener.AcceptTcpClient().GetStream();
        reader = new StreamReader(stream);
        writer = new StreamWriter(stream) { AutoFlush = true };
    }

    public object[] Receive()
    {
        return (object[])((object[])js.DeserializeObject(reader.ReadLine()))[0];
    }

    public void Send(params string[][] rows)
    {
        writer.WriteLine(js.Serialize(rows));
    }
}
