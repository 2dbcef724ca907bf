/*
 * The start: logs in to the service with the user and passwords given, then polls the shop's
 * visitors, claimed coupons and sold trades at the interval of the settings, printing new visitor
 * nicks and coupon buyers, until the service says that the user logged in elsewhere.
 */
using System;
using System.Threading;
using FtbwwClient.Properties;
using FTopIntf;
using TaobaoNetwork;

namespace FtbwwClient
{
    static class Program
    {
        static void Main(string[] args)
        {
            // One argument logs in the old way with the user alone; two add the password; four add
            // the new password and its confirmation and send the change flag "1" instead of "0".
            if (args.Length != 1 && args.Length != 2 && args.Length != 4)
            {
                Console.WriteLine("用法：FtbwwClient.exe 用户名 [密码 [新密码 确认新密码]]");
                return;
            }
            Settings set = Settings.Default;
            TBClient tb = new TBClient();
            tb.Connect(set.ServiceHost, set.ServicePort);
            tb.GetGoodsIdnTitle();
            if (args.Length == 1)
                tb.LoginOld(args[0]);
            else if (args.Length == 2)
                tb.Login(args[0], args[1], "", "", "0");
            else
                tb.Login(args[0], args[1], args[2], args[3], "1");
            // isHF is set when the service's reply is handled on the reader thread, so this checks
            // it every 100 ms and has no time limit.
            while (tb.userInfo.isHF == 0)
                Thread.Sleep(100);
            // -2 here means the login was refused.
            if (tb.userInfo.isHF == -2)
                return;
            Console.WriteLine("登录成功：" + tb.userInfo.homePage + (tb.userInfo.isHF == 1 ? " 已付费" : " 未付费") + "，到期 " + tb.userInfo.deadLine);

            // The app URL is UrlApp with the AppID from the login reply appended.
            CFTopManup top = new CFTopManup(args[0], tb.userInfo.AppSecret, set.UrlApp + tb.userInfo.AppID, set.UrlAuth, set.UrlApi);
            top.SessionKey = set.SessionKey;
            // Each job runs through Poll, so a failing call prints its message and the loop goes
            // on.
            Poll(() => top.getBuyerInfo());
            // Kept across rounds and passed by reference, so any change that qryAllYhq makes to it
            // holds for later rounds.
            bool isFirst = true;
            while (tb.userInfo.isHF != -2)
            {
                tb.GetVR(args[0]);
                Poll(() =>
                {
                    // Cleared before each query so that only the text added this round is printed.
                    top.gStrLK = "";
                    top.qryAllYhq(ref isFirst);
                    if (top.gStrLK != "")
                        Console.Write("领取优惠券：\r\n" + top.gStrLK);
                });
                // Today from midnight to the next midnight, as text in the current culture.
                Poll(() => top.UptTradesSold(DateTime.Today.ToString(), DateTime.Today.AddDays(1).ToString()));
                // PollSeconds × 10 steps of 100 ms, e.g. 30 seconds gives 300 steps, ending early
                // once isHF becomes -2.
                for (int i = 0; i < set.PollSeconds * 10 && tb.userInfo.isHF != -2; i++)
                {
                    Thread.Sleep(100);
                    // Under the lock on tb, the message is printed and both fields are reset
                    // together.
                    lock (tb)
                    {
                        if (tb.haveNewData)
                        {
                            Console.Write("新访客：\r\n" + tb.visitMsg);
                            tb.visitMsg = "";
                            tb.haveNewData = false;
                        }
                    }
                }
            }
            Console.WriteLine("您的账号已在别处登录，程序退出。");
        }

        /// <summary>
        /// Runs the job and prints the message of any exception instead of letting it end the
        /// program.
        /// </summary>
        static void Poll(Action job)
        {
            try
            {
                job();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
