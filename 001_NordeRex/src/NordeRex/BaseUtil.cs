/*
 * Holds the plumbing shared by the endpoint helpers: the app and secret keys read once from
 * settings, request signing with lowercase SHA-256 hex, and DoRequest. DoRequest sends a form
 * query by GET, POST, PUT or DELETE, parses the JSON into BaseInfo and passes it to CheckResponse.
 * The public Request*Type wrappers only fix the method and the default retry count. Derived
 * helpers sign their own query, call a wrapper, then call CheckHash on a hash they rebuild from
 * the reply. Error replies become BadResponseException, and unknown statuses are also written to a
 * daily log file before the throw.
 */
using FontInstallerSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace NordeRex
{
    class BaseUtil
    {
        /// <summary>
        /// Read once during type initialization, so APP_KEY and SECRET_KEY keep the values stored
        /// at that moment. A failure in Read surfaces as TypeInitializationException on the first
        /// use of any helper.
        /// </summary>
        static readonly FontInstallerSetting.SettingAction action = new FontInstallerSetting.SettingAction();
        static readonly FontInstallerSetting.SettingType config = action.Read();
        public static string APP_KEY = config.appKey;
        public static string SECRET_KEY = config.secretKey;

        /// <summary>
        /// Plain concatenation with no separator. A base ending in "/" plus "fontfile" yields the
        /// fontfile path under it, while a base without the slash would run the two together.
        /// </summary>
        public static string GetRequestURL(string url)
        {
            return  string.Format("{0}{1}", Setting.REQUEST_URL, url);
        }

        /// <summary>
        /// Returns 64 lowercase hex characters, two for each of the 32 hash bytes. Encoding.ASCII
        /// maps every non-ASCII character to '?', so two inputs that differ only in such characters
        /// hash the same.
        /// </summary>
        public static string GetHash(string str)
        {
            //ハッシュを求める文字列をバイト配列に変換
            byte[] bs = Encoding.ASCII.GetBytes(str);

            //SHA256Managedオブジェクトを作成
            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            //バイト配列からハッシュ値を求める
            byte[] bsSha = sha.ComputeHash(bs);

            //結果を受け取るためのStringBuilderオブジェクトを作成
            StringBuilder result = new StringBuilder();
            //ハッシュ値を16進数で文字列に変換
            foreach (byte b in bsSha)
            {
                // "x2" pads to two digits, so a byte 0x0A becomes "0a" and the length stays fixed.
                result.Append(string.Format("{0:x2}", b));
            }

            return result.ToString();
        }

        /// <summary>
        /// Carries one request into DoRequest, which reads request_url and query. query must
        /// already be URL-escaped, because it is sent as is, either on the URL or in the body.
        /// </summary>
        public class ApiParam
        {
            public string query
            {
                get;set;
            }

            public string err_msg
            {
                get;set;
            }
            public string request_url
            {
                get;set;
            }
            public string date
            {
                get;set;
            }
            public string hash
            {
                get;set;
            }
        }

        /// <summary>
        /// One shape for the replies of every endpoint. JSON is mapped onto it by property name,
        /// case-sensitively under the System.Text.Json defaults, and any field an endpoint does not
        /// send stays null, or 0 for the int fields.
        /// </summary>
        public class BaseInfo
        {
            /// <summary>
            /// Nested object read from the "user" key of a reply.
            /// </summary>
            public class User
            {
                public string company_name
                {
                    get; set;
                }
                public string company_read
                {
                    get; set;
                }
                public string section_name
                {
                    get; set;
                }
                public string user_name
                {
                    get; set;
                }
                public string user_read
                {
                    get; set;
                }
                public string address
                {
                    get; set;
                }
                public string tel
                {
                    get; set;
                }
                public string post_number
                {
                    get; set;
                }
                public string buy_date
                {
                    get; set;
                }
                public string buy_shop
                {
                    get; set;
                }
                public string mail
                {
                    get; set;
                }
                public int del_flag
                {
                    get; set;
                }

            }

            /// <summary>
            /// Nested object read from "product". fonts and update_list are JSON objects read as
            /// dictionaries keyed by their member names.
            /// </summary>
            public class Product
            {
                public class Fonts
                {
                    public string font_name
                    {
                        get;set;
                    }
                    public string font_file_name
                    {
                        get;set;
                    }
                    public string type_face
                    {
                        get;set;
                    }
                    public string font_type
                    {
                        get;set;
                    }
                    public string selected
                    {
                        get;set;
                    }
                    public string active
                    {
                        get;set;
                    }
                    public string salt
                    {
                        get;set;
                    }
                    public string update_date
                    {
                        get;set;
                    }
                }

                public class UpdateList
                {
                    public string serial
                    {
                        get;set;
                    }
                    public string serial_token
                    {
                        get;set;
                    }
                    public string expiration_date
                    {
                        get;set;
                    }
                }

                public string product_name
                {
                    get; set;
                }
                public string fonts_limit
                {
                    get; set;
                }
                public string font_used
                {
                    get; set;
                }
                public string expiration_date
                {
                    get; set;
                }
                public string font_type
                {
                    get; set;
                }
                public string update_date
                {
                    get; set;
                }
                public string expiration_limit
                {
                    get; set;
                }
                public string server_time
                {
                    get; set;
                }
                public string time_limit_over
                {
                    get; set;
                }
                public string interval
                {
                    get; set;
                }
                public string interval_type
                {
                    get; set;
                }
                public string serial_type
                {
                    get; set;
                }
                public string salt
                {
                    get; set;
                }
                public Dictionary<string, Fonts> fonts
                {
                    get; set;
                }
                public string serial_token
                {
                    get; set;
                }
                public Dictionary<string, UpdateList> update_list
                {
                    get; set;
                }
                public int serial_del_flag
                {
                    get; set;
                }
                public int product_del_flag
                {
                    get; set;
                }
            }

            /// <summary>
            /// Entry type of the "products" dictionary, keyed by the member names of that JSON
            /// object.
            /// </summary>
            public class Products
            {
                public class Fonts
                {
                    public string font_name
                    {
                        get; set;
                    }
                    public string update_date 
                    {
                        get; set;
                    }
                }
                public string product_name
                {
                    get;set;
                }
                public string serial
                {
                    get;set;
                }
                public Dictionary<string, Fonts> fonts
                {
                    get; set;
                }
                public string serial_token
                {
                    get;set;
                }
                public string acrivate_date
                {
                    get;set;
                }
            }

            //共通項目 
            public string app_key
            {
                get; set;
            }
            public string secret_key
            {
                get; set;
            }
            /// <summary>
            /// Declared string, so the reply must send the status as a JSON string such as "1". A
            /// bare number fails deserialization under the default options and goes through
            /// DoRequest's retry or throw path.
            /// </summary>
            public string status
            {
                get; set;
            }
            public string hash
            {
                get; set;
            }
            public string date
            {
                get; set;
            }
            public string activate_date
            {
                get; set;
            }
            public string install_count
            {
                get; set;
            }
            public string font_used
            {
                get; set;
            }
            public string os
            {
                get; set;
            }
            public string font_type
            {
                get; set;
            }
            public string product_update_date
            {
                get; set;
            }
            public string serial_token
            {
                get; set;
            }
            public string active_date
            {
                get; set;
            }
            public string document
            {
                get;set;
            }
            public string font_file_name
            {
                get; set;
            }
            public string font_file_data
            {
                get; set;
            }
            public string token
            {
                get; set;
            }
            public string login_token
            {
                get; set;
            }
            public string permission
            {
                get; set;
            }
            public string login_date
            {
                get; set;
            }
            public string buy_date
            {
                get; set;
            }
            public string buy_shop
            {
                get; set;
            }
            public string uuid
            {
                get; set;
            }
            /// <summary>
            /// Declared int, so the JSON must hold a number here; a quoted value makes
            /// deserialization throw under the default options.
            /// </summary>
            public int serial_del_flag
            {
                get; set;
            }
            public string message
            {
                get; set;
            }

            public User user
            {
                get; set;
            }
            public Product product
            {
                get; set;
            }
            public Dictionary<string, Products> products
            {
                get; set;
            }
        }

        /// <summary>
        /// Status codes as the strings that appear in status. CheckResponse accepts SUCCESS_STATUS
        /// and throws on every other one.
        /// </summary>
        public class ApiResponseStatus {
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

        /// <summary>
        /// Makes up to retryCnt attempts and returns true after the first one whose reply parses
        /// and passes CheckResponse. Every failure, including an error status from the server, is
        /// retried after 3 seconds, and the last one is rethrown. False comes back only when
        /// retryCnt is 0 or less, since the loop then never runs. Example: retryCnt 3 with three
        /// failures waits twice, 6 seconds in all, then throws the third exception.
        /// </summary>
        private static bool DoRequest(ApiParam param, string method, ref BaseInfo resData, int retryCnt)
        {
            System.Diagnostics.Trace.WriteLine("DoRequest retryCnt:" + retryCnt);
            System.Diagnostics.Trace.WriteLine(method + ":" + param.request_url);
            for (int i = 0; i < retryCnt; i++)
            {
                HttpWebRequest httpWebRequest;
                // GET puts the query on the URL. POST, PUT and DELETE send it as the body below,
                // and any other method string sends it nowhere.
                if (method == "GET")
                {
                    httpWebRequest = (HttpWebRequest)WebRequest.Create(param.request_url + "?" + param.query); //GETの場合
                }
                else
                {
                    httpWebRequest = (HttpWebRequest)WebRequest.Create(param.request_url);                      //POSTの場合
                }

                // 180000 ms, three minutes, limits reads and writes on the streams. The wait for
                // the connection and response is governed by the separate Timeout property, which
                // stays at its default.
                httpWebRequest.ReadWriteTimeout = 180000;                                                   //タイムアウトの設定
                httpWebRequest.Method = method;                                                             //操作メソッドを登録
                try
                {
                    if (method == "POST" || method == "PUT" || method == "DELETE")
                    {
                        //POST・PUT・DELETEの場合
                        byte[] postBytes = Encoding.ASCII.GetBytes(param.query);
                        // ASCII is enough here because Uri.EscapeDataString leaves only ASCII
                        // characters in the query. ContentLength has to equal the bytes written
                        // below.
                        httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                        httpWebRequest.ContentLength = postBytes.Length;

                        using (Stream postStream = httpWebRequest.GetRequestStream())
                        {
                            postStream.Write(postBytes, 0, postBytes.Length);
                        }
                    }
                    //wait通信
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        using (Stream responseStream = httpWebResponse.GetResponseStream())
                        using (StreamReader sr = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            // Reached only for a success HTTP status, because GetResponse throws
                            // WebException on error statuses; that exception takes the same retry
                            // path.
                            string response = sr.ReadToEnd();
                            // Reassigns the caller's object through ref. A JSON body of null
                            // yields null, and CheckResponse then throws NullReferenceException on
                            // resData.status, which is retried like any other failure.
                            resData = JsonSerializer.Deserialize<BaseInfo>(response);
                            CheckResponse(resData);
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e);
                    // i counts from 0, so this is true for every attempt but the last.
                    if (i < retryCnt - 1)
                    {
                        System.Diagnostics.Trace.WriteLine("retry..." + i);
                        System.Threading.Thread.Sleep(3000);
                        continue;
                    }
                    else
                    {
                        // A bare throw keeps the original stack trace for the caller.
                        throw;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Single attempt by default. resData receives the parsed reply, and the success flag from
        /// DoRequest is dropped because failures already throw.
        /// </summary>
        public static void RequestGetType(ApiParam param, ref BaseInfo resData, int retryCnt = 1)
        {
            DoRequest(param, "GET", ref resData, retryCnt);
        }

        public static void RequestPostType(ApiParam param, ref BaseInfo resData, int retryCnt = 1)
        {
            DoRequest(param, "POST", ref resData, retryCnt);
        }

        public delegate void RequestDelegate(bool isSuccess);

        /// <summary>
        /// Returns at once and runs the POST on a thread-pool task. requestDelegate is called from
        /// finally on that worker thread, with true only when the request succeeded. Any exception
        /// is turned into false rather than thrown, and the parsed reply is not handed back, so
        /// callers that touch UI must marshal back themselves.
        /// </summary>
        public static void RequestPostTypeAsync(ApiParam param, RequestDelegate requestDelegate, int retryCnt = 1)
        {
            _ = Task.Factory.StartNew(() =>
            {
                bool result = false;
                BaseInfo resData = new BaseInfo();
                try
                {
                    result = DoRequest(param, "POST", ref resData, retryCnt);
                }
                catch (Exception)
                {
                    result = false;
                }
                finally
                {
                    requestDelegate.Invoke(result);
                }
            });
        }
        public static void RequestPutType(ApiParam param, ref BaseInfo resData, int retryCnt = 1)
        {
            DoRequest(param, "PUT", ref resData, retryCnt);
        }

        /// <summary>
        /// Defaults to three attempts, unlike the other wrappers, which default to one.
        /// </summary>
        public static void RequestDeleteType(ApiParam param, ref BaseInfo resData, int retryCnt = 3)
        {
            DoRequest(param, "DELETE", ref resData, retryCnt);
        }

        /// <summary>
        /// Passes only on SUCCESS_STATUS. Each named error status throws with the server's own
        /// message. Anything else, including a missing (null) status, is first written by
        /// OutputErrLog and then throws a generic message asking the user to try again later.
        /// </summary>
        public static void CheckResponse(BaseInfo resData)
        {
            System.Diagnostics.Trace.WriteLine("response status:" + resData.status);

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
                default:
                    OutputErrLog(resData);
                    throw new BadResponseException("アプリケーションに問題が発生しました。\n時間を置いて再度お試しください。");

                // Its place after default does not matter: C# matches case labels before falling
                // back to default.
                case ApiResponseStatus.SUCCESS_STATUS:
                    break;
            }
        }

        /// <summary>
        /// Compares ignoring case, so uppercase hex from the server still matches GetHash's
        /// lowercase output. A null on either side fails, and a failure throws the same generic
        /// message as an unknown status.
        /// </summary>
        public static void CheckHash(string resDataHash, string hash)
        {
            if (resDataHash == null || hash == null ||
                !string.Equals(resDataHash, hash, StringComparison.OrdinalIgnoreCase))
            {
                throw new BadResponseException("アプリケーションに問題が発生しました。\n時間を置いて再度お試しください。");
            }
        }

        /// <summary>
        /// True only when a HEAD request to url + "license" with a signed query answers 200 OK. Any
        /// exception, including WebException for an error status or a network failure, gives false.
        /// url must end with a separator, because "license?" is appended directly.
        /// </summary>
        public static bool CheckOnline(string url)
        {
            try
            {
                string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
                // Signed the same way as DocumentUtil.GetUseCondition, over the app key, secret
                // key and date only.
                string hash = GetHash(APP_KEY + SECRET_KEY + date);

                string param = string.Format("app_key={0}&hash={1}&date={2}",
                        Uri.EscapeDataString(APP_KEY),
                        Uri.EscapeDataString(hash),
                        Uri.EscapeDataString(date)
                        );

                url = url + "license?" + param;
                System.Net.WebRequest request = WebRequest.Create(url);
                request.Method = "HEAD";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                bool retFlg = (response.StatusCode == HttpStatusCode.OK);
                response.Close();
                return (retFlg);
            }
            catch(Exception)
            {
                return (false);
            }
        }
        /// <summary>
        /// Appends to a file per day, e.g. errorlog_20240501.txt. Console output goes back to its
        /// former writer after this returns.
        /// </summary>
        public static void OutputErrLog(BaseInfo resData)
        {
            // Appends UTF-8 text under Setting.logsPath. The folder must already exist, since
            // StreamWriter does not create it, and an exception here leaves CheckResponse in place
            // of its BadResponseException.
            StreamWriter sw = new StreamWriter(Setting.logsPath + @"\" + "errorlog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", true, Encoding.GetEncoding("UTF-8"));
            TextWriter consoleOut = Console.Out;
            Console.SetOut(sw);
            Console.WriteLine("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] status: " + resData.status);
            Console.WriteLine("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "] message: " + resData.message);
            Console.WriteLine();

            Console.SetOut(consoleOut);
            sw.Dispose();
        }
    }
}
