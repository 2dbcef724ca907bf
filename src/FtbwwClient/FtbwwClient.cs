namespace FtbwwClient
{
    /// <summary>
    /// 新用户扫描委托
    /// </summary>
    public delegate void DgShowScanMsg(int code, string msg);

    /// <summary>
    /// 发消息委托
    /// </summary>
    public delegate void DgShowSendWwMsg(string buyerNick, int code, string msg);

    /// <summary>
    /// 旺旺状态变化委托
    /// </summary>
    public delegate void DgShowWwStatus(int stat, string status);

}
