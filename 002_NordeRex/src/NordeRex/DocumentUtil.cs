/*
 * Fetches the license terms document from the license endpoint with a GET request signed by the
 * app key, secret key and a timestamp. It checks the response hash over app key, status, document
 * and date, then returns the document decoded from Base64 as UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using static NordeRex.BaseUtil;
using static System.Net.Mime.MediaTypeNames;

namespace NordeRex
{
	class DocumentUtil : BaseUtil
	{
		private static string REQUEST_URL = GetRequestURL("license");
		public static string GetUseCondition()
		{
			string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
			string hash_text = APP_KEY + SECRET_KEY + date;
			string hash = GetHash(hash_text);
			string query =
				$"app_key={Uri.EscapeDataString(APP_KEY)}" +
				$"&hash={Uri.EscapeDataString(hash)}" +
				$"&date={Uri.EscapeDataString(date)}";
			ApiParam param = new();
			param.request_url = REQUEST_URL;
			param.query = query;
			param.date = date;
			param.hash = hash;
			BaseInfo resData = new();
			RequestGetType(param, ref resData);
			string res_data_hash_text = resData.app_key + SECRET_KEY + resData.status + resData.document + resData.date;
			string res_data_hash =GetHash(res_data_hash_text);
			CheckHash(resData.hash, res_data_hash);
			// Decoding happens only after the hash check, and that check covers the still-encoded
			// text.
			return Encoding.GetEncoding("UTF-8").GetString(Convert.FromBase64String(resData.document));
		}
	}
}
