/*
 * Turns result rows from the service into login state, visit records and a list of buyer nicks.
 * Login, LoginOld and GetVR send a one-row string matrix whose first cell is a request code.
 * Replies come back through HandleData, which dispatches each row on its numeric code. LoginOK
 * fills userInfo, whose homePage later decides which referring URLs belong to the shop. intoDB
 * resolves product titles through a dictionary mirrored in goodsInfo, so loading it with
 * GetGoodsIdnTitle beforehand spares page fetches for known products; new nicks collect in
 * visitMsg.
 */
using System;
using System.Data.OleDb;
using System.Data;
using FtbwwClient;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using DotNet.Utilities;

namespace TaobaoNetwork
{
    class TBClient : ClientBase
    {
        public string conString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=yhqClient.mdb";

        public UserInfo userInfo = new UserInfo();

        //网站数据
        private bool _haveNewData = false;
        private string _visitMsg = "";
        public bool haveNewData
        {
            get { return _haveNewData; }
            set { _haveNewData = value; }
        }
        public string visitMsg
        {
            get { return _visitMsg; }
            set { _visitMsg = value; }
        }
        // 工具
        private ipaddress.Address138 addr138 = new ipaddress.Address138();
        private tbGoodsInfo.GetWebItemInfo wii = new tbGoodsInfo.GetWebItemInfo();
        /// <summary>
        /// Maps goodsID to title; GetGoodsIdnTitle fills it, and intoDB extends it and also writes
        /// each new pair to goodsInfo.
        /// </summary>
        private Dictionary<string, string> DctGoodsIdnTitle = new Dictionary<string, string>();

        //注册GoodsTitle.
        public void GetGoodsIdnTitle()
        {
            //清空字典
            try
            {
                // The dictionary is cleared only after the fill succeeds, so a failed read keeps
                // the previous entries.
                using OleDbConnection conIsExist = new OleDbConnection(conString);
                conIsExist.Open();
                string selectSql = "select * from goodsInfo";

                OleDbDataAdapter da = new OleDbDataAdapter(selectSql, conIsExist);
                DataSet ds = new DataSet();
                da.Fill(ds);
                DataTable dt = ds.Tables[0];

                DctGoodsIdnTitle.Clear();

                string goodsID, goodsTitle;

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    goodsID = dt.Rows[i]["goodsID"].ToString();
                    goodsTitle = dt.Rows[i]["goodsTitle"].ToString();
                    // A duplicate goodsID keeps the title of its last row.
                    DctGoodsIdnTitle[goodsID] = goodsTitle;
                }
            }
            catch
            {
            }
        }
        //数据库中插入goodid,title
        public void InsertGoodsIdnTitle(string aGoodsID, string aGoodsTitle)
        {
            // OLE DB binds ? placeholders by position, not by name, so the AddWithValue calls must
            // stay in column order; nulls become empty strings and any failure is swallowed.
            try
            {
                using OleDbConnection conIsExist = new OleDbConnection(conString);
                conIsExist.Open();
                string insertSql = "insert into goodsInfo(goodsID,goodsTitle) values(?,?)";

                OleDbCommand oc = new OleDbCommand(insertSql, conIsExist);
                oc.Parameters.AddWithValue("@goodsID", aGoodsID ?? "");
                oc.Parameters.AddWithValue("@goodsTitle", aGoodsTitle ?? "");
                oc.ExecuteNonQuery();
            }
            catch
            {
            }
        }

        //处理结果
        public override void HandleData(string[,] str)
        {
            int row = str.GetLength(0);
            int col = str.GetLength(1);
            for (int i = 0; i < row; i++)
            {
                string[] ParamOut = new string[col];
                for (int j = 0; j < col; j++)
                {
                    ParamOut[j] = str[i, j];
                }
                // A non-numeric or null code makes int.Parse throw, and four handlers rethrow
                // server errors, so one bad row ends the loop and skips both the remaining rows
                // and the haveNewData check. Example: rows coded 8200 then 8400 run GetVROK, then
                // Disconnect.
                switch (int.Parse(str[i, 0]))
                {
                    case 8100: LoginOK(ParamOut);
                        break;
                    case 8200: GetVROK(ParamOut);
                        break;
                    case 8201: GetNickNoGuid(ParamOut);
                        break;
                    case 8300: GetGuidnNick(ParamOut);
                        break;
                    case 8400: Disconnect();
                        break;
                    default: break;
                }
            }
            // Tests the accumulated text, not this call's rows, so once any nick has been
            // collected every later call sets the flag again until visitMsg is cleared.
            if (visitMsg != "")
            {
                haveNewData = true;
            }
        }

        //返回 寂寞的ok 8201 昵称为空的不做更新
        private void GetNickNoGuid(string[] ParamOut)
        {
            try
            {
                string ret = ParamOut[1];
                if (ret == "")
                {
                    string buyer_nick = ParamOut[2];
                    // Each nick is listed once, as a whole line.
                    if (("\r\n" + visitMsg).IndexOf("\r\n" + buyer_nick + "\r\n") == -1)
                    {
                        visitMsg = visitMsg + buyer_nick + "\r\n";
                    }
                    //插入一条记录 guid是空的
                    using OleDbConnection conIn = new OleDbConnection(conString);
                    conIn.Open();
                    // Only the nick and the home page are bound, in that order; guid, city and IP
                    // are written empty, guidFlag is '253', and the current time is embedded as a
                    // #date# literal in the current culture's format.
                    string addSql = "insert into visitRecord(buyer_guid,buyer_nick,preUrl,buyer_city,createDate,guidFlag,buyer_ip,preUrlTitle) values('',?,?,'',#" + DateTime.Now.ToString() + "#,'253','','首页')";

                    OleDbCommand myCmd = new OleDbCommand(addSql, conIn);
                    myCmd.Parameters.AddWithValue("@buyer_nick", buyer_nick ?? "");
                    myCmd.Parameters.AddWithValue("@preUrl", userInfo.homePage ?? "");
                    myCmd.ExecuteNonQuery();
                }
                else
                {
                    throw new Exception(ret);
                }
            }
            catch (Exception e)
            {
                // Rewrapping keeps only the message, so callers lose the original exception type
                // and stack trace, whether the failure came from the service or the database.
                throw new Exception(e.Message);
            }
        }
        //返回 更新ok 8300
        private void GetGuidnNick(string[] ParamOut)
        {
            try
            {
                string ret = ParamOut[1];
                if (ret == "")
                {
                    uptVR(ParamOut);
                }
                else
                {
                    throw new Exception(ret);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        //更新
        private void uptVR(string[] ParamOut)
        {
            try
            {
                string buyer_guid = ParamOut[2];
                string buyer_nick = ParamOut[3];

                // Unlike the other paths there is no duplicate check, so a repeated nick is listed
                // again.
                visitMsg = visitMsg + buyer_nick + "\r\n";

                //更新访问记录表
                using OleDbConnection conIsExist = new OleDbConnection(conString);
                conIsExist.Open();
                string updateSql = "update visitRecord set buyer_nick=? where buyer_guid=?";

                OleDbCommand oc = new OleDbCommand(updateSql, conIsExist);
                oc.Parameters.AddWithValue("@buyer_nick", buyer_nick ?? "");
                oc.Parameters.AddWithValue("@buyer_guid", buyer_guid ?? "");
                oc.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Shown instead of thrown, so GetGuidnNick never sees database errors from here.
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Acts only for flag "255" and only fills rows whose nick is still empty, so stored nicks
        /// are kept. intoDB calls it before inserting the current visit, so that new row is
        /// untouched and carries its own nick.
        /// </summary>
        private void uptVR(string buyer_guid, string buyer_nick, string flag)
        {
            //更新前判断是不是会员账号
            if (flag == "255")
            {
                //是会员账号才更新
                try
                {
                    //更新访问记录表
                    using OleDbConnection conIsExist = new OleDbConnection(conString);
                    conIsExist.Open();
                    string updateSql = "update visitRecord set buyer_nick=? where buyer_nick='' and buyer_guid=?";

                    OleDbCommand oc = new OleDbCommand(updateSql, conIsExist);
                    oc.Parameters.AddWithValue("@buyer_nick", buyer_nick ?? "");
                    oc.Parameters.AddWithValue("@buyer_guid", buyer_guid ?? "");
                    oc.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }


        //老的登陆方式
        public void LoginOld(string userid)
        {
            try
            {
                //登陆验证
                string[,] ParamIn = new string[1, 2];
                // Same code as Login with only the user id; isHF is not reset to 0 first, so an
                // earlier value remains until a reply arrives.
                ParamIn[0, 0] = "9100";
                ParamIn[0, 1] = userid;
                SendData(ParamIn);
            }
            catch
            {
                userInfo.isHF = -2;
            }
        }
        //登陆
        public void Login(string userid, string pwd, string pwdNew, string pwdNewConfirm, string isChgPwd)
        {
            try
            {
                // Columns differ from the parameter order: the change-password flag sits in column
                // 3, before the new passwords.
                string[,] ParamIn = new string[1, 6];
                ParamIn[0, 0] = "9100";
                ParamIn[0, 1] = userid;
                ParamIn[0, 2] = pwd;
                ParamIn[0, 3] = isChgPwd;
                ParamIn[0, 4] = pwdNew;
                ParamIn[0, 5] = pwdNewConfirm;
                // Reset so isHF no longer shows a previous attempt; LoginOK later sets 1 or -1,
                // and failures set -2.
                userInfo.isHF = 0;
                SendData(ParamIn);
            }
            catch
            {
                userInfo.isHF = -2;
            }
        }
        //异地登陆
        public void Disconnect()
        {
            userInfo.isHF = -2;
        }

        //取访问记录
        public void GetVR(string userTbNick)
        {
            try
            {
                string[,] ParamIn = new string[1, 3];
                ParamIn[0, 0] = "9200";
                ParamIn[0, 1] = userTbNick;
                ParamIn[0, 2] = getMaxCreateDate();
                SendData(ParamIn);
            }
            catch
            {
            }
        }
        /// <summary>
        /// An empty visitRecord makes MAX return DBNull, whose ToString is empty, so the current
        /// time is used; parse or database failures also fall back to it. The result is formatted
        /// in the current culture.
        /// </summary>
        public string getMaxCreateDate()
        {
            DateTime myDate = DateTime.Now;
            try
            {
                //更新访问记录表
                using OleDbConnection conIsExist = new OleDbConnection(conString);
                conIsExist.Open();
                OleDbCommand myCmd = new OleDbCommand("select max(createdate) as maxCreatedate from visitRecord", conIsExist);
                using OleDbDataReader myDataReader = myCmd.ExecuteReader();
                myDataReader.Read();
                if (!string.IsNullOrEmpty(myDataReader["maxCreatedate"].ToString()))
                {
                    myDate = DateTime.Parse(myDataReader["maxCreatedate"].ToString());
                }
            }
            catch
            {
                myDate = DateTime.Now;
            }
            return myDate.ToString();
        }
        
        //返回 ok 8100
        public void LoginOK(string[] ParamOut)
        {
            try
            {
                // Columns 2 to 9 fill userInfo in order, and column 6 must parse as a bool. A
                // parse failure is rethrown after the earlier fields are already set.
                string ret = ParamOut[1];
                if (ret == "")
                {
                    userInfo.Md5Code = ParamOut[2];
                    userInfo.AppID = ParamOut[3];
                    userInfo.AppSecret = ParamOut[4];
                    userInfo.deadLine = DateTime.Parse(ParamOut[5]);
                    if (bool.Parse(ParamOut[6]))
                        userInfo.isHF = 1;
                    else
                        userInfo.isHF = -1;
                    userInfo.yzm = ParamOut[7];
                    userInfo.homePage = ParamOut[8];
                    userInfo.isChgPwdOK = ParamOut[9];
                }
                else
                {
                    userInfo.isHF = -2;
                    // Only "-3" in column 2 sets isChgPwdOK to "E"; isHF is already -2 when the
                    // exception leaves.
                    if (ParamOut[2] == "-3")
                    {
                        userInfo.isChgPwdOK = "E";
                    }
                    throw new Exception(ret);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        //返回8200
        public void GetVROK(string[] ParamOut)
        {
            try
            {
                // Only a non-empty status reaches callers as an exception; intoDB swallows its own
                // failures, so a dropped visit raises nothing.
                string ret = ParamOut[1];
                if (ret == "")
                {
                    intoDB(ParamOut);
                }
                else
                {
                    throw new Exception(ret);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        //插入数据库
        public void intoDB(string[] ParamOut)
        {
            try
            {
                // Column 2 is the referring URL; for example "item.htm?id=123" gives item id
                // "123".
                string preUrl = ParamOut[2];
                //拿到itemid
                string itemid = wii.GetItemid(preUrl);

                string Title = "";
                //取商品标题
                //首先访问字典
                if (DctGoodsIdnTitle.ContainsKey(itemid))
                {
                    Title = DctGoodsIdnTitle[itemid];
                }
                else if (itemid == "")
                {
                    // An id-less URL is kept only when it contains the shop's domain. If homePage
                    // has no dotted host, GetDomain returns "" and IndexOf("") is 0, so every such
                    // URL passes; a null homePage makes GetDomain throw and the catch drops the
                    // row.
                    if (preUrl.IndexOf(wii.GetDomain(userInfo.homePage)) > -1)
                    {
                        Title = "首页";
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // An empty title means the page failed to load or does not mention the shop's
                    // domain, and the visit is not stored. A page without a title tag gives null,
                    // which passes this check and is saved to goodsInfo as an empty string.
                    Title = wii.GetOneItem(preUrl, userInfo.homePage).title;
                    if (Title == "")
                        return;		//是其他网站，不抓取

                    //插入新出现的记录
                    DctGoodsIdnTitle.Add(itemid, Title);
                    // The ContainsKey test above means the id is new, so Add cannot throw; the
                    // dictionary keeps the entry even if the table insert fails.
                    InsertGoodsIdnTitle(itemid, Title);
                }

                string createdate = DateTime.Now.ToString();
                string buyer_nick = ParamOut[5];
                string guidFlag = ParamOut[6];
                string rtime = ParamOut[7];

                // Columns 5, 6, 7, 9 and 13 give nick, flag, rtime, IP and guid, so a row shorter
                // than 14 columns is dropped by the catch; addr138's result for the IP is stored
                // as buyer_city.
                string buyer_ip = ParamOut[9];

                string buyer_city = addr138.GetIPAdress(buyer_ip);
                string buyer_guid = ParamOut[13];
                // A blank nick skips visitMsg and the update, but the visit row is still inserted.
                if (buyer_nick.Trim() != "")//昵称不为空计入来访记录
                {
                    if (("\r\n" + visitMsg).IndexOf("\r\n" + buyer_nick + "\r\n") == -1)
                    {
                        visitMsg = visitMsg + buyer_nick + "\r\n";
                    }
                    if (guidFlag == "255") //是买家会员才直接计入数据库
                    {
                        //更新是不是会员账号
                        uptVR(buyer_guid, buyer_nick, guidFlag);
                    }
                }

                using OleDbConnection conIn = new OleDbConnection(conString);

                conIn.Open();
                OleDbCommand myCmd = new OleDbCommand("insert into visitRecord(buyer_guid,buyer_nick,preUrl,buyer_city,rtime,guidFlag,buyer_ip,preUrlTitle) values(?,?,?,?,?,?,?,?)", conIn);
                myCmd.Parameters.AddWithValue("@buyer_guid", buyer_guid ?? "");
                myCmd.Parameters.AddWithValue("@buyer_nick", buyer_nick ?? "");
                myCmd.Parameters.AddWithValue("@preUrl", preUrl ?? "");
                myCmd.Parameters.AddWithValue("@buyer_city", buyer_city ?? "");
                myCmd.Parameters.AddWithValue("@rtime", rtime ?? "");
                myCmd.Parameters.AddWithValue("@guidFlag", guidFlag ?? "");
                myCmd.Parameters.AddWithValue("@buyer_ip", buyer_ip ?? "");
                myCmd.Parameters.AddWithValue("@preUrlTitle", Title ?? "");
                myCmd.ExecuteNonQuery();

            }
            catch//获取访问记录失败
            {
            }
        }

    }
}
