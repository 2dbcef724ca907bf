/*
 * The logged-in user as the service's 8100 reply gives it. isHF is 1 for a paid user and -1 for
 * an unpaid one, 0 while no reply has come, and -2 after a refused login or a login elsewhere.
 */
using System;

namespace TaobaoNetwork
{
    class UserInfo
    {
        public int isHF;
        public string Md5Code;
        public string AppID;
        public string AppSecret;
        public DateTime deadLine;
        public string yzm;
        public string homePage;
        public string isChgPwdOK;
    }
}
