/*
 * Polls the Top API for coupon claims and sold trades and stores them in a local Jet database
 * through OLE DB, with a small helper class for grid rows in the forms. CFTopManup holds the API
 * client, the session key and in-memory caches. qryAllYhq first collects enabled coupon ids into
 * lastTotal and loads recently stored coupon numbers into gListCN. For each coupon it then
 * compares the current claim total with the last one, pages through only the new claims and writes
 * each through insertToTb. UptTradesSold pages through sold trades for a date range and inserts
 * those whose ids are not in gListTSID, which getTradesSold fills from trade_his. Buyer tags
 * loaded by getBuyerInfo into buyerInfo appear in gStrLK only for buyers already loaded when
 * insertToTb runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Top.Api;
using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using BeltaNix;
namespace FTopIntf
{
    /// <summary>
    /// Event data carrying an integer code and a message, both fixed at construction and exposed
    /// read-only.
    /// </summary>
    public class FTEvArg : EventArgs {
        private int FevCode;
        private string FevMsg;
        public FTEvArg(int evCode,string evMsg) {
            this.FevCode = evCode;
            this.FevMsg = evMsg;
        }
        public int FTevCode { get { return FevCode; } }
        public string FTevMsg { get { return FevMsg; } }
    }    
    /// <summary>
    /// 业务类
    /// </summary>
    public class CFTopManup
    {
        //主要参数
        private string Fappkey;
        private string FcurUser;
        private string Fappsecret;
        private string FSessionkey;
        public string FUrlApp;
        public string FUrlAuth;
        public string FUrlApi;
        /// <summary>
        /// Shared connection used only by the coupon insert command; every query method opens its
        /// own connection to the same file.
        /// </summary>
        public OleDbConnection odcLktx;
        private OleDbCommand odc;
        
        /// <summary>
        /// Setting this after construction does not affect the client, which was built with the
        /// secret passed to the constructor.
        /// </summary>
        public string AppSecret {
            get { return Fappsecret; }
            set { Fappsecret = value; }
        }
        /// <summary>
        /// Sent with every Execute call; the constructor sets it to an empty string.
        /// </summary>
        public string SessionKey {
            get { return FSessionkey; }
            set { FSessionkey = value; }
        }
        //获取优惠券使用情况的活动ID，并记录该活动已经领取多少张优惠券
        public Dictionary<long, long> lastTotal = new Dictionary<long, long>();
        public Dictionary<long, string> EndTime = new Dictionary<long, string>();//记录每个优惠活动的结束时间
        /// <summary>
        /// The request objects are fields reused across calls, so a property set by one call, such
        /// as req1's page size, stays until a later call sets it again; calls on one instance share
        /// them.
        /// </summary>
        private PromotionActivityGetRequest req = new PromotionActivityGetRequest();
        private PromotionCoupondetailGetRequest req1 = new PromotionCoupondetailGetRequest();
        private PromotionCouponsGetRequest  req2 = new PromotionCouponsGetRequest();
        /// <summary>
        /// Running text of buyers seen by insertToTb, one "nick:tag" line each; it must be non-null
        /// before insertToTb runs, because it is searched without a null check.
        /// </summary>
        public  string gStrLK;

        private TradesSoldGetRequest reqTS = new TradesSoldGetRequest();
        /// <summary>
        /// JavaScriptSerializer turns JSON objects into Dictionary&lt;string, object&gt; and arrays
        /// into object[], which is why replies are walked with those casts; a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
        private ITopClient client = null;
        /// <summary>
        /// Coupon numbers known to be stored in tyhq, checked before each insert so a coupon is
        /// written once.
        /// </summary>
        public List<long> gListCN = new List<long>();
        /// <summary>
        /// Buyer nick to tag, filled by getBuyerInfo and read by insertToTb.
        /// </summary>
        public Dictionary<string, string> buyerInfo = new Dictionary<string, string>();

        /// <summary>
        /// Trade ids already in trade_his, kept as text and matched against the tid text of each
        /// API row.
        /// </summary>
        public List<string> gListTSID = new List<string>();

        /// <summary>
        /// The relative file name is resolved against the process's current directory.
        /// </summary>
        public string conString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=yhq.mdb";
        //构造函数
        public CFTopManup(string Cuser,string appsecret,string urlapp,
            string urlauth,string urlapi) {
            FcurUser = Cuser;
            // The app key is the text after the first '=' in urlapp, e.g. "...?appkey=12345" gives
            // "12345"; with no '=' the whole string is used.
            Fappkey = urlapp.Substring(urlapp.IndexOf('=') + 1);
            FUrlApi = urlapi;
            FUrlApp = urlapp;
            FUrlAuth = urlauth;
            Fappsecret = appsecret;
            FSessionkey = "";
            // The client is built once here with the app key, secret and API url and asks for JSON
            // replies, so later changes to those fields do not reach it.
            client = new DefaultTopClient(FUrlApi, Fappkey, Fappsecret, "json");
            // Created but not opened; insertToTb opens it when it finds it closed.
            odcLktx = new OleDbConnection(conString);
            // One shared insert command for claimed coupons; its connection is opened on first use
            // and left open.
            odc = new OleDbCommand("insert into tyhq(coupon_number,buyer_nick,channel,state) values(?,?,?,?) ", odcLktx);
            // Must run after odc exists, since it adds the parameters to that command.
            InitialOdcParam();
        }
        

        //设置操作参数
        private void InitialOdcParam() {
            // OLE DB binds '?' placeholders by position, so parameters must be added in the same
            // order as the columns in the insert.
            OleDbParameter param = new OleDbParameter();
            param.OleDbType = OleDbType.BigInt;
            param.SourceColumn = "coupon_number";
            odc.Parameters.Add(param);

            param = new OleDbParameter();
            param.OleDbType = OleDbType.VarWChar;
            param.Size = 50;
            param.SourceColumn = "buyer_nick";
            odc.Parameters.Add(param);

            param = new OleDbParameter();
            param.OleDbType = OleDbType.VarWChar;
            param.Size = 50;
            param.SourceColumn = "channel";
            odc.Parameters.Add(param);

            param = new OleDbParameter();
            param.OleDbType = OleDbType.VarWChar;
            param.Size = 50;
            param.SourceColumn = "state";
            odc.Parameters.Add(param);
        }
        //优惠券明细记录
        public void insertToTb(Dictionary<string, object> item) {
            try
            {
                // item is expected to be one coupon_detail entry with coupon_number as a long and
                // buyer_nick, channel and state as strings; each direct cast throws otherwise.
                string strBuyer = (string)item["buyer_nick"];
                odc.Parameters[0].Value = (long)item["coupon_number"];
                odc.Parameters[1].Value = strBuyer;
                odc.Parameters[2].Value = (string)item["channel"];
                odc.Parameters[3].Value = (string)item["state"];
                // Each buyer gets at most one "nick:" line in gStrLK, followed by their tag from
                // buyerInfo when known.
                if (gStrLK.IndexOf(strBuyer + ":") < 0) {
                    if (buyerInfo.ContainsKey(strBuyer))
                    {
                        gStrLK = gStrLK + strBuyer + ":" + buyerInfo[strBuyer] + "\r\n";
                    } 
                    else 
                    {
                        gStrLK = gStrLK + strBuyer + ":\r\n";
                    }
                }
                
                if (odcLktx.State == ConnectionState.Closed) odcLktx.Open();
                // gStrLK is updated before the insert runs, so a buyer's line stays in gStrLK even
                // when the insert then fails.
                odc.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Any failure, including a missing key or wrong type in item, is rethrown with the
                // method name prefixed.
                throw new Exception("insertToTb" + e.Message);
            }
        }
        //获取所有的活动ID，并将这些活动组成一个list
        private void getAllActivityIDS(ITopClient client)
        {
            // Only activities whose status is exactly "enabled" are tracked. Ids already present
            // keep their totals, so a repeated call adds new activities without resetting counts;
            // coupon_id is unboxed as int and widened to the long key.
            try
            {
                PromotionActivityGetResponse rep = client.Execute(req, SessionKey);

                Dictionary<string, object> dictValue = (Dictionary<string, object>)js.DeserializeObject(rep.Body);
                if (dictValue.ContainsKey("promotion_activity_get_response"))
                {
                    dictValue = (Dictionary<string, object>)dictValue["promotion_activity_get_response"];
                    dictValue = (Dictionary<string, object>)dictValue["activitys"];
                    object[] oa = (object[])dictValue["activity"];
                    foreach (object o in oa)
                    {
                        dictValue = (Dictionary<string, object>)o;

                        int cid = (int)dictValue["coupon_id"];
                        string strstatus = (string)dictValue["status"];

                        if (strstatus == "enabled")
                        {
                            if (!lastTotal.ContainsKey(cid)) lastTotal.Add(cid, 0);
                        }
                    }
                }
                else if (!rep.Body.Contains("没有订购")) throw new Exception("查询活动ID时出错:" + Environment.NewLine + rep.Body);
            }
            catch (Exception e) {
                throw new Exception("getAllActivityIDS" + e.Message);
            } 
                
        }
        //获取昨天最后优惠券数据(isfirst:是否第一次也就是启动 cid:优惠券ID)
        private long getLastTotal(Dictionary<string, object> dictValue, bool isfirst, long cid)
        {
            // On the first run the total read here becomes the baseline in lastTotal, so claims
            // made before start-up are never inserted; on later runs it is only returned for
            // comparison.
            long nLastTotal = 0;

            if (dictValue.ContainsKey("promotion_coupondetail_get_response"))
            {
                dictValue = (Dictionary<string, object>)dictValue["promotion_coupondetail_get_response"];
                nLastTotal = (int)dictValue["total_results"];
                if (isfirst)
                {
                    lastTotal[cid] = nLastTotal;
                }
            }
            else throw new Exception("查询优惠券total_results时出错:" + Environment.NewLine + js.Serialize(dictValue));

            return nLastTotal;
        }

        /// <summary>
        /// Returns the end_time of the first coupon in the reply for this coupon id.
        /// </summary>
        private string getEndTime(ITopClient client,long cid) {
            // Only CouponId is set on the shared req2. If the reply's coupon array is empty,
            // ot2[0] throws and the error reaches qryAllYhq's handler.
            req2.CouponId = cid;
            PromotionCouponsGetResponse rep2 = client.Execute(req2, SessionKey);
            Dictionary<string, object> dictValue2 = (Dictionary<string, object>)js.DeserializeObject(rep2.Body);
            if (dictValue2.ContainsKey("promotion_coupons_get_response"))
            {
                dictValue2 = (Dictionary<string, object>)dictValue2["promotion_coupons_get_response"];
                dictValue2 = (Dictionary<string, object>)dictValue2["coupons"];
                object[] ot2 = (object[])dictValue2["coupon"];
                dictValue2 = (Dictionary<string, object>)ot2[0];
                return (string)dictValue2["end_time"];
            }
            else throw new Exception("查询EndTime时出错:" + Environment.NewLine + rep2.Body);
        }

        /// <summary>
        /// Returns coupon numbers recorded in the last 16 days, using a Jet #yyyy-MM-dd# date
        /// literal.
        /// </summary>
        public DataTable getCouponNumber() {
            try{
                using OleDbConnection con1 = new OleDbConnection(conString);
                con1.Open();
                string qrySql = "select coupon_number from tyhq where rtime>#";
                DateTime dateNow = DateTime.Now;
                // The literal holds only the date, so the cutoff is midnight 16 days back and rows
                // from later that day are included.
                dateNow = dateNow.AddDays(-16);//15天的一定是领取了的取最近16天的就好
                OleDbDataAdapter myDa1 = new OleDbDataAdapter(qrySql + dateNow.ToString("yyyy-MM-dd") + "#", con1);
                OleDbCommandBuilder cbd1 = new OleDbCommandBuilder(myDa1);
                DataSet myDs1 = new DataSet();
                myDs1.Clear();
                myDa1.Fill(myDs1);
                DataTable dt1 = myDs1.Tables[0];
                // Fill copies the rows into memory, so the returned table stays usable after the
                // connection closes.
                con1.Close();
                return dt1;
            }
            catch (Exception e)
            {
                throw new Exception("提取数据库中优惠劵数据出错（getCouponNumber）：" + e.Message);
            }
        }
        /// <summary>
        /// Same query as above, but it refills gListCN, the in-memory list used to skip coupons
        /// already stored.
        /// </summary>
        public void getCouponNumber(string aStrType)
        {
            try
            {
                // The list is cleared before the query, so a failed load leaves it empty or partly
                // filled; qryAllYhq reloads it only when it is empty.
                gListCN.Clear();
                using OleDbConnection con1 = new OleDbConnection(conString);
                con1.Open();
                string qrySql = "select coupon_number from tyhq where rtime>#";
                DateTime dateNow = DateTime.Now;
                dateNow = dateNow.AddDays(-16);//15天的一定是领取了的取最近16天的就好
                OleDbDataAdapter myDa1 = new OleDbDataAdapter(qrySql + dateNow.ToString("yyyy-MM-dd") + "#", con1);
                DataSet myDs1 = new DataSet();
                myDs1.Clear();
                myDa1.Fill(myDs1);
                DataTable dt1 = myDs1.Tables[0];
                for(int i1 = 0; i1 < dt1.Rows.Count;i1++){
                    // coupon_number is parsed through its text form, so a null value throws and
                    // aborts the load.
                    gListCN.Add(long.Parse(dt1.Rows[i1]["coupon_number"].ToString()));
                }
                
                con1.Close();
            }
            catch (Exception e)
            {
                throw new Exception("提取数据库中优惠劵数据出错（getCouponNumber）：" + e.Message);
            }
        }

        //提取买家备注表
        public DataTable getBuyerInfo()
        {
            // The tags are computed in SQL with Jet's IIF and CStr; the full table is returned for
            // display and buyerInfo is filled as a side effect.
            try
            {
                using OleDbConnection con1 = new OleDbConnection(conString);
                con1.Open();
                // buyerType rules: any trade means an old customer, more than 2 visits a frequent
                // one, 1 or 2 visits an occasional one, otherwise first visit. For description
                // "vip", 2 trades and 5 visits, DetailInfo is "vip|交易2次|访问5次".
                string aStrBuyers = "select buyer_nick,tradeCount,visitCount,description,remarks,\r\n"
                    +"IIF(description<>'',description+'|','')\r\n"
                    +"+IIF(tradeCount>0,'交易'+CStr(tradeCount)+'次|','')\r\n"
                    + "+IIF(visitCount>0,'访问'+CStr(visitCount)+'次','') as DetailInfo,\r\n"
                    + "iif(tradeCount>0,'老顾客',iif(visitCount>2,'常光顾的顾客',\r\n"
                    + "iif(visitCount>0,'偶尔光顾的顾客','第一次光顾的顾客'))) as buyerType\r\n"
                    + "from buyerInfo\r\n";

                OleDbDataAdapter myDa1 = new OleDbDataAdapter(aStrBuyers, con1);
                OleDbCommandBuilder cbd1 = new OleDbCommandBuilder(myDa1);
                DataSet myDs1 = new DataSet();
                myDs1.Clear();
                myDa1.Fill(myDs1);
                DataTable dt1 = myDs1.Tables[0];
                string askey = "";
                string asValue = "";
                for (int i1 = 0; i1 < dt1.Rows.Count; i1++)
                {
                    askey = dt1.Rows[i1]["buyer_nick"].ToString();
                    // The tag is built as 【buyerType|DetailInfo】, e.g. "【老顾客|vip|交易2次|访问5次】".
                    asValue = "【" + dt1.Rows[i1]["buyerType"].ToString() + "|" + dt1.Rows[i1]["DetailInfo"].ToString() + '】';
                    // Existing entries are never overwritten, so a second call does not refresh
                    // tags already loaded.
                    if (!buyerInfo.ContainsKey(askey))
                    {
                        buyerInfo.Add(askey, asValue);
                    }
                }
                
                con1.Close();
                return dt1;
            }
            catch (Exception e)
            {
                throw new Exception("提取用户情况表出错（getBuyerInfo）：" + e.Message);
            }
        }
        //读取淘宝API中交易情况，如果本地数据库中有，就不读取了，
        //不然重复太多次了
        //将购物情况存关表命名为trade_his
        public void UptTradesSold(string aStrBg, string aStrEd)
        {
            try
            {
                // Trade ids already stored for the range are loaded only when the list is empty;
                // they decide which trades are skipped below.
                if (gListTSID.Count == 0)
                {
                    getTradesSold(aStrBg, aStrEd);
                }
                // Both bounds are parsed with current culture rules; a string DateTime.Parse
                // rejects throws and is wrapped below.
                DateTime dateTBg= DateTime.Parse(aStrBg);
                DateTime dateEd= DateTime.Parse(aStrEd);
                using OleDbConnection con1 = new OleDbConnection(conString);
                // A local command hiding the odc field, bound to con1, which is disposed when the
                // method's using scope ends.
                OleDbCommand odc = new OleDbCommand("insert into trade_his(buyer_nick,trade_date,trade_id,modify_time) values(?,?,?,?) ", con1);
                OleDbParameter param = new OleDbParameter();
                param.OleDbType = OleDbType.VarWChar;
                param.SourceColumn = "buyer_nick";
                odc.Parameters.Add(param);
                param = new OleDbParameter();
                param.OleDbType = OleDbType.Date;
                param.SourceColumn = "trade_date";
                odc.Parameters.Add(param);
                param = new OleDbParameter();
                param.OleDbType = OleDbType.VarWChar;
                param.SourceColumn = "trade_id";
                odc.Parameters.Add(param);
                param = new OleDbParameter();
                param.OleDbType = OleDbType.Date;
                param.SourceColumn = "modify_time";
                odc.Parameters.Add(param);

                string aStrFields = "buyer_nick,created,tid,modified";
                string aStrFls = StringFormat.uf_getFieldList(aStrFields);
                // Pages of 50, walked until HasNext is false. The created-time range is the same
                // for every page.
                reqTS.PageSize = 50L;
                reqTS.PageNo = 1L;
                reqTS.UseHasNext = true;
                // The field list is sent with a trailing comma added.
                reqTS.Fields = aStrFls + ',';
                bool bl_next=true;

                // JSONOpt is given the field names, the reply root and the trades/trade path to
                // the rows; each page's body is passed to it in turn, and dtJson is read only
                // after the paging loop ends.
                JSONOpt jsopt = new JSONOpt(aStrFields, "", "trades_sold_get_response");
                jsopt.MApiItem1 = "trades";
                jsopt.MApiItem2 = "trade";
                TradesSoldGetResponse trds ;
                do
                {
                    reqTS.StartCreated = dateTBg;
                    reqTS.EndCreated = dateEd;
                    trds = client.Execute(reqTS, SessionKey);
                    jsopt.MJsonStr = trds.Body;
                    jsopt.parseJsonToTable();
                    // The cast throws if HasNext is null, which aborts the whole update before any
                    // row is written.
                    bl_next = (bool)trds.HasNext;
                    reqTS.PageNo = reqTS.PageNo + 1;
                }
                while (bl_next);
                //将数据写到本地数据库
                if (con1.State == ConnectionState.Closed) con1.Open();

                string strtid, strbuyer_nick;
                // Rows are inserted one at a time; an error on one row stops the rest, while rows
                // already inserted stay and their ids are already in gListTSID.
                for(int i1 = 0;i1 < jsopt.dtJson.Rows.Count;i1++){
                    strtid = jsopt.dtJson.Rows[i1]["tid"].ToString();
                    strbuyer_nick = jsopt.dtJson.Rows[i1]["buyer_nick"].ToString();
                    // A trade id is inserted only once; it is added to gListTSID after a
                    // successful insert, so repeated calls do not duplicate rows.
                    if (gListTSID.IndexOf(strtid) < 0)
                    {
                        odc.Parameters[0].Value = strbuyer_nick;
                        // created and modified are taken as text and parsed again, so their format
                        // must be one DateTime.Parse accepts.
                        odc.Parameters[1].Value = DateTime.Parse(jsopt.dtJson.Rows[i1]["created"].ToString());
                        odc.Parameters[2].Value = strtid;
                        odc.Parameters[3].Value = DateTime.Parse(jsopt.dtJson.Rows[i1]["modified"].ToString());
                        if (con1.State == ConnectionState.Closed) con1.Open();
                        odc.ExecuteNonQuery();
                        gListTSID.Add(strtid);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("读淘宝API，将数据插入数据库中，并记录用户买东西的次数时出错（UptTradesSold）：" + e.Message);
            }
        }

        //提取本机数据库中已记录的交易
        public void getTradesSold(string aStrBg,string aStrEd)
        {
            try
            {
                // The range is half-open: trades dated exactly at the end bound are excluded,
                // while those at the start bound are included.
                gListTSID.Clear();
                using OleDbConnection con1 = new OleDbConnection(conString);
                con1.Open();
                OleDbCommand cmd1 = new OleDbCommand("select trade_id from trade_his"
                    + " where trade_date>=? and trade_date<?", con1);
                // OLE DB binds by position, so these names are labels only and the order must
                // match the two ? marks.
                cmd1.Parameters.Add("trade_bg", OleDbType.Date).Value = DateTime.Parse(aStrBg);
                cmd1.Parameters.Add("trade_ed", OleDbType.Date).Value = DateTime.Parse(aStrEd);
                OleDbDataAdapter myDa1 = new OleDbDataAdapter(cmd1);
                DataSet myDs1 = new DataSet();
                myDs1.Clear();
                myDa1.Fill(myDs1);
                DataTable dt1 = myDs1.Tables[0];
                for (int i1 = 0; i1 < dt1.Rows.Count; i1++)
                {
                    gListTSID.Add(dt1.Rows[i1]["trade_id"].ToString());
                }
                con1.Close();
            }
            catch (Exception e)
            {
                throw new Exception("提取本机数据库销售信息时出错（UptTradesSold）：" + e.Message);
            }
            
        }

        //查询优惠券的方法
        public void qryAllYhq(ref bool isFirst) {
            // isFirst is passed by reference: on a true pass only baselines are recorded, and the
            // caller's flag becomes false once every coupon id has been read without an escaping
            // error.
            try
            {
                //1.没有读取到活动ID的情况下，读取活动ID
                if (lastTotal.Count == 0) {
                    getAllActivityIDS(client);
                    if (lastTotal.Count == 0) {
                        throw new Exception("你还没有订购优惠券服务");
                    }
                }
                if (gListCN.Count == 0)
                {
                    getCouponNumber("");
                }
                string strRat = "";
                //2.对每个活动的优惠券进行查询
                // The keys are copied to a list because lastTotal values are assigned inside the
                // loop.
                List<long> keylst = lastTotal.Keys.ToList<long>();
                // Ids are never removed from lastTotal, so every activity found once keeps being
                // queried on each call.
                foreach (long cid in keylst)
                {
                    PromotionCoupondetailGetResponse rep1;
                    //1、2. 第二次查询的时候就查询上一次读取到的优惠券总数数据。
                    req1.CouponId = cid;
                    // A one-item page is enough here, since only total_results is read from this
                    // reply.
                    req1.PageSize = 1;
                    req1.PageNo = 1;
                    string strEndTime;
                    DateTime UseEndTime;
                    // End times are fetched once per coupon id and then taken from the EndTime
                    // cache.
                    if (EndTime.Keys.ToList<long>().IndexOf(cid) < 0)
                    {
                        strEndTime = getEndTime(client, cid);
                        EndTime.Add(cid, strEndTime);
                        UseEndTime = DateTime.Parse(strEndTime);
                    }
                    else 
                    {
                        UseEndTime = DateTime.Parse(EndTime[cid]);
                    }
                    // The query end time is one day past the coupon's end time.
                    UseEndTime = UseEndTime.AddDays(1);
                    req1.EndTime = UseEndTime;
                    rep1 = client.Execute(req1, SessionKey);
                    Dictionary<string, object> dictValue = (Dictionary<string, object>)js.DeserializeObject(rep1.Body);
                //获取活动的总数量，对于firstrun 来说是昨天领取的优惠券总量
                    long nTotal = getLastTotal(dictValue, isFirst, cid);
                //每次循环执行上次最大值后面一个数据,就是比昨天多出来的数据
                    if (!isFirst && nTotal > lastTotal[cid])
                    {
                        req1.PageSize = 20;
                        // Paging restarts at the page holding the first new claim. With lastTotal
                        // 45 and nTotal 62 at 20 per page, PageNo is 45/20+1 = 3 and nTotalSum
                        // starts at 40; page 3 counts 41 to 60 and skips 41 to 45, page 4 counts
                        // 61 and 62, and the loop ends.
                        req1.PageNo = lastTotal[cid] / req1.PageSize + 1L;
                        // nTotalSum is the position of the last row counted, so it starts at the
                        // number of rows on the pages being skipped.
                        long nTotalSum = (long)((req1.PageNo - 1) * req1.PageSize);
                        //写成循环
                        do
                        {
                            rep1 = client.Execute(req1, SessionKey);
                            dictValue = (Dictionary<string, object>)js.DeserializeObject(rep1.Body);
                            if (dictValue.ContainsKey("promotion_coupondetail_get_response"))
                            {

                                dictValue = (Dictionary<string, object>)dictValue["promotion_coupondetail_get_response"];
                                dictValue = (Dictionary<string, object>)dictValue["coupon_details"];
                                object[] ot = (object[])dictValue["coupon_detail"];
                                foreach (object o in ot)
                                {
                                    nTotalSum++;
                                    dictValue = (Dictionary<string, object>)o;
                                    // Rows counted up to the old total were stored on earlier
                                    // passes and are skipped.
                                    if (nTotalSum > lastTotal[cid])
                                    {
                                        try
                                        {
                                            long coupon_number = (long)dictValue["coupon_number"];
                                            // A coupon already in gListCN is not inserted again,
                                            // even if it reappears in the listing; it is added
                                            // only once its insert succeeded.
                                            if (gListCN.IndexOf(coupon_number) < 0)
                                            {
                                                insertToTb(dictValue);
                                                gListCN.Add(coupon_number);
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            // Insert errors are collected instead of thrown so the
                                            // other coupons and activities are still processed.
                                            // They are reported together after isFirst is cleared,
                                            // and the totals are then kept so the next call reads
                                            // the failed coupons again.
                                            strRat = strRat + e1.Message + ";";
                                        }
                                    }
                                }
                                req1.PageNo = req1.PageNo + 1;
                            }
                            else throw new Exception(rep1.Body);
                        }
                        while (nTotalSum < nTotal);
                        //每个cid中最大数量都更新一下
                        if (strRat == "") lastTotal[cid] = nTotal;
                    }
                }
                // Reached only when no exception escaped the loop; otherwise isFirst stays true,
                // and the next call stores the then-current totals as new baselines.
                isFirst = false;
                if (strRat != "")
                {
                    throw new Exception("插入优惠劵数据时信息：" + strRat);
                }
            }
            catch (Exception e) {
                throw new Exception("提取优惠劵领取情况时出错（qryAllYhq）：" + e.Message);
            }
        }
    }
    /// <summary>
    /// Helpers for reading, writing and removing grid rows from the forms.
    /// </summary>
    public class COptionDB
    {
        public COptionDB() { 
        
        }
        //显示右键菜单
        public int showRightMenu(DataGridView dataGridView,ContextMenuStrip contextMenuStrip, DataGridViewCellMouseEventArgs e)
        {
            // Returns the clicked row, or 0 for any other button or for an out-of-range row such
            // as the header's -1; only a right click on an accepted row makes column 1 of that row
            // current and attaches the menu.
            int curRowIndex = 0;
            if (e.Button == MouseButtons.Right)
            {
                curRowIndex = e.RowIndex;
                if (e.RowIndex < 0 || e.RowIndex > dataGridView.Rows.Count)
                {
                    curRowIndex = 0;
                }
                else
                {
                    dataGridView.CurrentCell = dataGridView[1, curRowIndex];
                    dataGridView.ContextMenuStrip = contextMenuStrip;
                }
            }
            return curRowIndex;
        }
        //获取指定位置(curRow,colnum)
        public object GetColumeInfo(DataGridView dataGridView, int curRow, int colnum)
        {
            // Rows and cells are indexed directly, so an out-of-range row or column throws.
            return dataGridView.Rows[curRow].Cells[colnum].Value;
        }

        //设置指定位置(curRow,column)
        public int SetColumeInfo(DataGridView dataGridView, int curRow,int column,object info)
        {
            dataGridView.Rows[curRow].Cells[column].Value = info;
            // Returns the row's key from column 0, which must hold a boxed int or the cast throws.
            return (int)GetColumeInfo(dataGridView, curRow, 0);
        }
        

        //删除某行
        public int RemoveRow(DataGridView dataGridView, int curRow)
        {
            // The key is read before the row is removed, because the row is gone afterwards.
            int dkey = (int)GetColumeInfo(dataGridView, curRow, 0);
            dataGridView.Rows.RemoveAt(curRow);
            // The removed key and row index are written to the console.
            Console.WriteLine("删除的索引号" + dkey + "删除的行号" + curRow);

            return dkey;
        }
    }
}
