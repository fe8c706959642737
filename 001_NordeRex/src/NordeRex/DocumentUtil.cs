/*
 * Fetches the usage terms from the license endpoint with a query signed over the app key, secret
 * key and time only. It checks the reply hash over status, document and date, then returns the
 * document Base64-decoded as UTF-8 text.
 */
using System;
using System.Text;

namespace NordeRex
{
    class DocumentUtil : BaseUtil
    {
        readonly static string REQUEST_URL = GetRequestURL("license");
        public static string GetUseCondition()
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            string hash = GetHash(APP_KEY + SECRET_KEY + date);

            string query = string.Format("app_key={0}&hash={1}&date={2}",
                    Uri.EscapeDataString(APP_KEY),
                    Uri.EscapeDataString(hash),
                    Uri.EscapeDataString(date)
                    );

            ApiParam apiParam = new ApiParam();
            apiParam.request_url = REQUEST_URL;
            apiParam.query = query;
            apiParam.date = date;
            apiParam.hash = hash;
            BaseInfo resData = new BaseInfo();
            RequestGetType(apiParam, ref resData);
            string resDataHash = GetHash(resData.app_key + SECRET_KEY + resData.status + resData.document + resData.date);
            //ハッシュの照合
            CheckHash(resData.hash, resDataHash);

            // document must be valid Base64, or Convert throws FormatException after the hash
            // check has already passed.
            return Encoding.GetEncoding("UTF-8").GetString(Convert.FromBase64String(resData.document));
        }
    }
}
