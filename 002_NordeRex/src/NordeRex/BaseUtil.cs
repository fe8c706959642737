/*
 * Shared plumbing for the API helpers that derive from it: credentials loaded from the settings
 * file, SHA-256 hex signing, a retrying HTTP request routine, status checking and response-hash
 * verification. Every request goes through DoRequest. It sends a GET query string or a
 * form-encoded body, parses the JSON reply into BaseInfo and passes it to CheckResponse. Callers
 * then recompute their own hash and call CheckHash. Error statuses surface as
 * BadResponseException, and unknown statuses are also appended to a daily error log.
 */
using FontInstallerSetting;
using NordeRex.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace NordeRex
{
	class BaseUtil
	{
		/// <summary>
		/// Static fields initialize in textual order, so the config is read once before the keys
		/// are copied from it. A missing settings file leaves config null, and the type initializer
		/// then fails on the next line.
		/// </summary>
		private static SettingAction confAction = new SettingAction();
		private static SettingType config = confAction.Read();
		public static string APP_KEY = config.appKey;
		public static string SECRET_KEY = config.secretKey;

		public delegate void RequestDelegate(bool isSuccess);
		/// <summary>
		/// One flat shape serves every endpoint's JSON reply. Property names must equal the JSON
		/// keys, because default System.Text.Json matching is case-sensitive; keys absent from a
		/// reply leave their properties null or zero.
		/// </summary>
		public class BaseInfo
		{
			public string app_key {get; set;}
			public string secret_key {get; set;}
			public string status {get; set;}
			public string hash {get; set;}
			public string date {get; set;}
			public string activate_date {get; set;}
			public string install_count {get; set;}
			public string font_used {get; set;}
			public string os {get; set;}
			public string font_type {get; set;}
			public string product_update_date {get; set;}
			public string serial_token {get; set;}
			public string active_date {get; set;}
			public string document {get; set;}
			public string font_file_name {get; set;}
			public string font_file_data {get; set;}
			public string token {get; set;}
			public string login_token {get; set;}
			public string permission {get; set;}
			public string login_date {get; set;}
			public string buy_date {get; set;}
			public string buy_shop {get; set;}
			public string uuid {get; set;}
			public int serial_del_flag {get; set;}
			public string message {get; set;}
			public User user {get; set;}
			public Product product {get; set;}
			public Dictionary<string, Products> products {get; set;}
			
			public class User
			{
				public string company_name { get; set; }
				public string company_read { get; set; }
				public string section_name { get; set; }
				public string user_name { get; set; }
				public string user_read { get; set; }
				public string address { get; set; }
				public string tel { get; set; }
				public string post_number { get; set; }
				public string buy_date { get; set; }
				public string buy_shop { get; set; }
				public string mail { get; set; }
				public int del_flag { get; set; }
			}
			public class Product
			{
				public string product_name { get; set; }
				public string fonts_limit { get; set; }
				public string font_used { get; set; }
				public string expiration_date { get; set; }
				public string font_type { get; set; }
				public string update_date { get; set; }
				public string expiration_limit { get; set; }
				public string server_time { get; set; }
				public string time_limit_over { get; set; }
				public string interval { get; set; }
				public string interval_type { get; set; }
				public string serial_type { get; set; }
				public string salt { get; set; }
				public Dictionary<string, Fonts> fonts {get; set;}
				public string serial_token { get; set; }
				public int serial_del_flag { get; set; }
				public int product_del_flag { get; set; }
				public Dictionary<string, UpdateList> update_list {get; set;}
				public class Fonts
				{
					public string font_name { get; set; }
					public string font_file_name { get; set; }
					public string type_face { get; set; }
					public string font_type { get; set; }
					public string selected { get; set; }
					public string active { get; set; }
					public string salt { get; set; }
					public string update_date { get; set; }
				}
				public class UpdateList
				{
					public string serial { get; set; }
					public string serial_token { get; set; }
					public string expiration_date { get; set; }
				}
			}
			public class Products
			{
				public string product_name { get; set; }
				public string serial {get; set;}
				public string serial_token { get; set; }
				public string acrivate_date { get; set; }
				public Dictionary<string, Fonts> fonts {get; set;}
				public class Fonts
				{
					public string font_name { get; set; }
					public string update_date { get; set; }
				}

			}
		}
		public class ApiParam
		{
			public string query { get; set; }
			public string err_msg { get; set; }
			public string request_url { get; set; }
			public string date {get; set;}
			public string hash { get; set; }
		}
		/// <summary>
		/// Status codes arrive as strings and are compared as strings in CheckResponse.
		/// </summary>
		public class ApiResponseStatus
		{
		    public const string SUCCESS_STATUS = "1";
		    public const string NO_ACTIVATED_STATUS = "201";
		    public const string EXPIRATION_STATUS = "202";
		    public const string INVALID_SERIAL_STATUS = "203";
		    public const string ALREADY_ACTIVATED_STATUS = "204";
		    public const string INVALID_PARAM_STATUS = "901";
		    public const string INVALID_HASH_STATUS = "902";
		    public const string EXPIRATION_REQUEST_STATUS = "903";
		    public const string APP_KEY_STATUS = "904";
		    public const string SERVER_ERROR_STATUS = "905";
		    public const string BAT_STATUS_SERIAL = "906";
		    public const string ERROR_LOGIN = "907";
		    public const string BAD_ACCESS_FONT = "918";
		    public const string BAD_ACCESS_PRODUCT = "919";
		    public const string NOT_ACTIVATE_SERIAL = "920";
		    public const string BAD_ACCESS_SERIAL = "921";
		}
		public static string GetRequestURL(string url)
		{
			return $"{Setting.REQUEST_URL}{url}";
		}
		/// <summary>
		/// Produces the hex form of SHA-256 over the ASCII bytes of str; characters outside ASCII
		/// become '?' before hashing. The output is always 64 lowercase hex characters; for
		/// example, a byte 0x0A becomes 0a.
		/// </summary>
		public static string GetHash(string str)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(str);

			SHA256 sha256Hash = new SHA256CryptoServiceProvider();
			byte[] hash = sha256Hash.ComputeHash(bytes);

			StringBuilder sb = new StringBuilder();
			foreach (var h in hash)
			{
				sb.Append($"{h:x2}");
			}
			return sb.ToString();
		}
		/// <summary>
		/// Makes up to retryCnt attempts. Any exception, including an error status thrown by
		/// CheckResponse, is logged and retried after three seconds, except on the last attempt,
		/// which rethrows. Example: retryCnt 3 gives attempts 0, 1 and 2, with two 3-second waits
		/// before the third failure propagates. The method returns false only when retryCnt is zero
		/// or less and nothing is sent.
		/// </summary>
		private static bool DoRequest(ApiParam param, string method, ref BaseInfo resData, int retryCnt)
		{
			Trace.WriteLine(@"DoRequest retryCnt:" + retryCnt.ToString());
			Trace.WriteLine(method + ":" + param.request_url);

			for (int cnt = 0; cnt < retryCnt; cnt++)
			{
				HttpWebRequest webr;
				if (method == "GET")
				{
					// GET carries the parameters in the URL; every other method sends them as the
					// request body.
					webr = (HttpWebRequest)WebRequest.Create(param.request_url + "?" + param.query);
				}
				else
				{
					webr = (HttpWebRequest)WebRequest.Create(param.request_url);
				}

				// This limit covers reading and writing the streams; the connection timeout keeps
				// its default.
				webr.ReadWriteTimeout = 180000;//180秒

				webr.Method = method;

				try
				{
					if (method == "POST" || method == "PUT" || method == "DELETE")
					{
						// Values escaped with Uri.EscapeDataString are pure ASCII, so encoding the
						// body as ASCII loses nothing.
						byte[] postDataBytes = Encoding.ASCII.GetBytes(param.query);

						webr.ContentType = "application/x-www-form-urlencoded";
						webr.ContentLength = postDataBytes.Length;

						// The body is written inside the try block, so a failure while sending is
						// retried too.
						using (Stream reqStream = webr.GetRequestStream())
						{
							reqStream.Write(postDataBytes, 0, postDataBytes.Length);
						}
					}
					using (HttpWebResponse wres = (HttpWebResponse)webr.GetResponse())
					{
						using (Stream stream = wres.GetResponseStream())
						{
							using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
							{
								string res = sr.ReadToEnd();
								// The caller's resData is replaced by the parsed object, so
								// anything it held before is lost.
								resData = System.Text.Json.JsonSerializer.Deserialize<BaseInfo>(res);
								CheckResponse(resData);
							}
						}
					}
					return true;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
					if (cnt < retryCnt - 1)
					{
						Trace.WriteLine(@"retry..." + cnt.ToString());
						System.Threading.Thread.Sleep(3000);
						continue;
					}
					throw;
				}
			}
			return false;
		}
		public static void RequestGetType(ApiParam param, ref BaseInfo resData, int retryCnt = 1)
		{
			DoRequest(param, "GET", ref resData, retryCnt);
		}
		public static void RequestPostType(ApiParam param, ref BaseInfo resData, int retryCnt = 1)
		{
			DoRequest(param, "POST", ref resData, retryCnt);
		}
		/// <summary>
		/// Runs the POST on a background task and reports only success or failure. The parsed
		/// response is discarded and exceptions are swallowed. The callback runs in finally on that
		/// worker thread, whatever the outcome.
		/// </summary>
		public static void RequestPostTypeAsync(ApiParam param, RequestDelegate requestDelegate, int retryCnt = 1)
		{
			Task.Factory.StartNew(() =>
			{
				bool isSuccess = false;
				BaseInfo resData = new();
				try
				{
					isSuccess = DoRequest(param, "POST", ref resData, retryCnt);
				}
				catch (Exception)
				{
					isSuccess = false;
				}
				finally
				{
					requestDelegate.Invoke(isSuccess);
				}
			});
		}
		public static void RequestPutType(ApiParam param, ref BaseInfo resData, int retryCnt = 1)
		{
			DoRequest(param, "PUT", ref resData, retryCnt);
		}
		/// <summary>
		/// Unlike the other wrappers, DELETE defaults to three attempts. None of the wrappers
		/// return DoRequest's result, so failures reach callers only as exceptions.
		/// </summary>
		public static void RequestDeleteType(ApiParam param, ref BaseInfo resData, int retryCnt = 3)
		{
			DoRequest(param, "DELETE", ref resData, retryCnt);
		}
		public static void CheckResponse(BaseInfo resData)
		{
			Trace.WriteLine(@"response status:" + resData.status);
			// Each listed error code throws with the server's message, and 1 passes. Any other
			// value, including a missing status, is logged and reported with a generic message.
			switch (resData.status)
			{
				case ApiResponseStatus.NO_ACTIVATED_STATUS:
				case ApiResponseStatus.INVALID_PARAM_STATUS:
				case ApiResponseStatus.BAD_ACCESS_SERIAL:
				case ApiResponseStatus.EXPIRATION_STATUS:
				case ApiResponseStatus.INVALID_HASH_STATUS:
				case ApiResponseStatus.INVALID_SERIAL_STATUS:
				case ApiResponseStatus.EXPIRATION_REQUEST_STATUS:
				case ApiResponseStatus.ALREADY_ACTIVATED_STATUS:
				case ApiResponseStatus.APP_KEY_STATUS:
				case ApiResponseStatus.SERVER_ERROR_STATUS:
				case ApiResponseStatus.BAT_STATUS_SERIAL:
				case ApiResponseStatus.ERROR_LOGIN:
				case ApiResponseStatus.BAD_ACCESS_FONT:
				case ApiResponseStatus.BAD_ACCESS_PRODUCT:
				case ApiResponseStatus.NOT_ACTIVATE_SERIAL:
					throw new BadResponseException(resData.message);
				case ApiResponseStatus.SUCCESS_STATUS:
					break;
				default:
					OutputErrLog(resData);
					throw new BadResponseException("アプリケーションに問題が発生しました。\n時間を置いて再度お試しください。");
			}
		}
		public static void CheckHash(string resDataHash, string hash)
		{
			// A missing hash on either side counts as a mismatch. Both sides are lowercased, so
			// hex case does not matter. FixedTimeEquals does not stop at the first differing byte,
			// and inputs of unequal length simply fail.
			if (string.IsNullOrEmpty(resDataHash) || string.IsNullOrEmpty(hash))
			{
				throw new BadResponseException("アプリケーションに問題が発生しました。\n時間を置いて再度お試しください。");
			}
			byte[] received = Encoding.ASCII.GetBytes(resDataHash.ToLowerInvariant());
			byte[] expected = Encoding.ASCII.GetBytes(hash.ToLowerInvariant());
			if (!CryptographicOperations.FixedTimeEquals(received, expected))
			{
				throw new BadResponseException("アプリケーションに問題が発生しました。\n時間を置いて再度お試しください。");
			}
		}
		/// <summary>
		/// サーバへ接続できるかリクエストする。
		/// </summary>
		public static bool CheckOnline(string url)
		{
			try
			{
				string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
				string hash_text = APP_KEY + SECRET_KEY + date;
				string hash = GetHash(hash_text);
				string query =
					$"app_key={Uri.EscapeDataString(APP_KEY)}" +
					$"&hash={Uri.EscapeDataString(hash)}" +
					$"&date={Uri.EscapeDataString(date)}";
				// Appends license and the query directly to url, so url must end where the
				// endpoint path begins. HEAD returns no body. Any failure, including non-success
				// responses that GetResponse throws, yields false.
				url += "license?" + query;
				HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
				req.Method = "HEAD";
				HttpWebResponse res = req.GetResponse() as HttpWebResponse;
				bool ret = res.StatusCode == HttpStatusCode.OK;
				res.Close();
				return ret;
			}
			catch (Exception)
			{
				return false;
			}
		}
		public static void OutputErrLog(BaseInfo resData)
		{
			// Uses one append-only file per local day, named errorlog_ followed by the date as
			// yyyyMMdd.
			string filePath = $@"{Setting.logsPath}\errorlog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
			StreamWriter sw = new StreamWriter(filePath, true, System.Text.Encoding.GetEncoding("UTF-8"));
			// Redirects Console globally to this file, then back to its former writer.
			TextWriter consoleOut = Console.Out;
			Console.SetOut(sw);
			Console.WriteLine("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] status: " + resData.status);
			Console.WriteLine("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] message: " + resData.message);
			Console.WriteLine();
			// Console is restored before the writer is disposed, so Console never points at a
			// closed writer.
			Console.SetOut(consoleOut);
			sw.Dispose();
		}
	}
}
