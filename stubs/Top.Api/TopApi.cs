/*
 * Stand-in for Top.Api, the shop platform's SDK, which no registry serves: only the members that
 * FTopIntf.cs uses. DefaultTopClient posts the API method, app key, session, format and the
 * request's parameters to the server URL as a form, and hands back the reply text as Body.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Top.Api.Response;

namespace Top.Api
{
    public class TopResponse
    {
        public string Body { get; set; }
    }

    public interface ITopRequest<T> where T : TopResponse
    {
        string GetApiMethodName();
        IDictionary<string, string> GetParameters();
    }

    public interface ITopClient
    {
        T Execute<T>(ITopRequest<T> request, string session) where T : TopResponse, new();
    }

    public class DefaultTopClient : ITopClient
    {
        private string serverUrl;
        private string appKey;
        private string format;

        /// <summary>
        /// appSecret is ignored here, so no signature or timestamp is sent, unlike the real client,
        /// which signs each request with the app secret.
        /// </summary>
        public DefaultTopClient(string serverUrl, string appKey, string appSecret, string format)
        {
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.format = format;
        }

        public T Execute<T>(ITopRequest<T> request, string session) where T : TopResponse, new()
        {
            IDictionary<string, string> form = request.GetParameters();
            form["method"] = request.GetApiMethodName();
            form["app_key"] = appKey;
            form["session"] = session;
            form["format"] = format;
            using (WebClient web = new WebClient())
            {
                web.Encoding = Encoding.UTF8;
                web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded;charset=utf-8";
                // Only Body is filled in this stub; the real SDK also parses the reply into the
                // response's typed properties.
                T response = new T();
                response.Body = web.UploadString(serverUrl, string.Join("&", form.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value ?? ""))));
                return response;
            }
        }

        // The parameters whose values are set, as name and value pairs; dates as the platform
        // writes them.
        internal static IDictionary<string, string> Params(params object[] pairs)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                object value = pairs[i + 1];
                if (value is DateTime)
                    value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (value != null)
                    result[(string)pairs[i]] = value is bool ? value.ToString().ToLower() : value.ToString();
            }
            return result;
        }
    }
}

namespace Top.Api.Domain
{
}

namespace Top.Api.Request
{
    public class PromotionActivityGetRequest : ITopRequest<PromotionActivityGetResponse>
    {
        public string GetApiMethodName() { return "taobao.promotion.activity.get"; }
        public IDictionary<string, string> GetParameters() { return DefaultTopClient.Params(); }
    }

    public class PromotionCouponsGetRequest : ITopRequest<PromotionCouponsGetResponse>
    {
        public long? CouponId { get; set; }
        public string GetApiMethodName() { return "taobao.promotion.coupons.get"; }
        public IDictionary<string, string> GetParameters() { return DefaultTopClient.Params("coupon_id", CouponId); }
    }

    public class PromotionCoupondetailGetRequest : ITopRequest<PromotionCoupondetailGetResponse>
    {
        public long? CouponId { get; set; }
        public DateTime? EndTime { get; set; }
        public long? PageNo { get; set; }
        public long? PageSize { get; set; }
        public string GetApiMethodName() { return "taobao.promotion.coupondetail.get"; }
        public IDictionary<string, string> GetParameters()
        {
            return DefaultTopClient.Params("coupon_id", CouponId, "end_time", EndTime, "page_no", PageNo, "page_size", PageSize);
        }
    }

    public class TradesSoldGetRequest : ITopRequest<TradesSoldGetResponse>
    {
        public string Fields { get; set; }
        public DateTime? StartCreated { get; set; }
        public DateTime? EndCreated { get; set; }
        public long? PageNo { get; set; }
        public long? PageSize { get; set; }
        public bool? UseHasNext { get; set; }
        public string GetApiMethodName() { return "taobao.trades.sold.get"; }
        public IDictionary<string, string> GetParameters()
        {
            return DefaultTopClient.Params("fields", Fields, "start_created", StartCreated, "end_created", EndCreated,
                "page_no", PageNo, "page_size", PageSize, "use_has_next", UseHasNext);
        }
    }
}

namespace Top.Api.Response
{
    public class PromotionActivityGetResponse : TopResponse { }
    public class PromotionCouponsGetResponse : TopResponse { }
    public class PromotionCoupondetailGetResponse : TopResponse { }

    public class TradesSoldGetResponse : TopResponse
    {
        // has_next of the reply; null in an error reply.
        public bool? HasNext
        {
            get
            {
                Dictionary<string, object> reply = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(Body);
                object value;
                if (reply.TryGetValue("trades_sold_get_response", out value) && ((Dictionary<string, object>)value).TryGetValue("has_next", out value))
                    return (bool)value;
                return null;
            }
        }
    }
}
