/*
 * Sends login and password-reissue requests to the server. RequestLoginAsync and RequestLogin
 * build the same signed query from the stored access token and UUID, a hash of the password, and
 * the machine's first IPv4 address. The async form hands the response to a callback. The
 * synchronous form verifies the response hash, writes the returned tokens and login time back to
 * the stored settings, and reports whether the server's UUID matches the stored one.
 * RequestRepassword sends only the mail address, signed with its own hash.
 */
using NordeRex.Model;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static NordeRex.BaseUtil;

namespace NordeRex
{
    class LoginUtil : BaseUtil
    {
        // ログインのURL
        private static string REQUEST_URL = BaseUtil.GetRequestURL("login");

        // 再発行のURL
        private static string REQUEST_REESSUE_URL = BaseUtil.GetRequestURL("reissue");

        /// <summary>
        /// The value is sent as its byte number, so NO goes out as "0" and YES as "1" in the
        /// uuidupdate parameter.
        /// </summary>
        public enum UUIDUPDATE : byte
        {
            NO, YES
        }

        /// <summary>
        /// ログイン処理を非同期で実行する
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="id"></param>
        /// <param name="password"></param>
        /// <param name="uuidUpdate">UUIDを更新するかどうか(更新しない前提なので0をデフォルトとする)</param>
        public static void RequestLoginAsync(RequestDelegate callback, string id, string password, UUIDUPDATE uuidUpdate = UUIDUPDATE.NO)
        {
            var settingAction = new FontInstallerSetting.SettingAction();
            var loginsetting = settingAction.Read();
            var acccessToken = loginsetting.accessToken;
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // Only the password's hash is sent, as pass_hash, and that same hash is also part of
            // the request hash.
            var pass = BaseUtil.GetHash(password);
            var uuid = loginsetting.uuid;
            var updateUuid = ((byte)uuidUpdate).ToString();
            // The hash is built before the null check below; string concatenation treats a null
            // token as empty, so the hash and the empty token sent in the query agree.
            var hash = BaseUtil.GetHash(APP_KEY + SECRET_KEY + acccessToken + id + pass + date);

            if (acccessToken == null) { acccessToken = ""; }
            string query = string.Format(
                 "app_key={0}&token={1}&mail={2}&pass_hash={3}&uuid={4}&uuidupdate={5}&hash={6}&date={7}&ip={8}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(acccessToken),
                 Uri.EscapeDataString(id),
                 Uri.EscapeDataString(pass),
                 Uri.EscapeDataString(uuid),
                 Uri.EscapeDataString(updateUuid),
                 Uri.EscapeDataString(hash),
                 Uri.EscapeDataString(date),
                 Uri.EscapeDataString(GetIPAddress())
                );

            var api_param = new ApiParam
            {
                request_url = REQUEST_URL,
                query = query,
                date = date,
                hash = hash
            };

            RequestPostTypeAsync(api_param, callback, 1);
        }

        public static bool RequestLogin(string id, string password, UUIDUPDATE uuidUpdate = UUIDUPDATE.NO)
        {
            var settingAction = new FontInstallerSetting.SettingAction();
            var loginsetting = settingAction.Read();
            var acccessToken = loginsetting.accessToken;
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            var pass = BaseUtil.GetHash(password);
            var uuid = loginsetting.uuid;
            var updateUuid = ((byte)uuidUpdate).ToString();
            var hash = BaseUtil.GetHash(APP_KEY + SECRET_KEY + acccessToken + id + pass + date);

            if (acccessToken == null) { acccessToken = ""; }
            string query = string.Format(
                 "app_key={0}&token={1}&mail={2}&pass_hash={3}&uuid={4}&uuidupdate={5}&hash={6}&date={7}&ip={8}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(acccessToken),
                 Uri.EscapeDataString(id),
                 Uri.EscapeDataString(pass),
                 Uri.EscapeDataString(uuid),
                 Uri.EscapeDataString(updateUuid),
                 Uri.EscapeDataString(hash),
                 Uri.EscapeDataString(date),
                 Uri.EscapeDataString(GetIPAddress())
                );

            var api_param = new ApiParam
            {
                request_url = REQUEST_URL,
                query = query,
                date = date,
                hash = hash
            };

            BaseInfo baseInfo = new BaseInfo();

            RequestPostType(api_param, ref baseInfo, 1);


            // The response hash covers status, both tokens, permission, login_date and date in
            // this order. A mismatch on any of them fails CheckHash.
            var new_hash = GetHash(baseInfo.app_key + SECRET_KEY + baseInfo.status + baseInfo.token + baseInfo.login_token + baseInfo.permission + baseInfo.login_date + baseInfo.date);
            CheckHash(baseInfo.hash, new_hash);
            // The login token and last login time are stored only when a UUID update was
            // requested. If login_date does not parse, TryParse leaves DateTime.MinValue, which is
            // stored as year 0001.
            if (uuidUpdate == UUIDUPDATE.YES)
            {
                loginsetting.loginToken = baseInfo.login_token;
                DateTime.TryParse(baseInfo.login_date, out var login_datetime);
                loginsetting.lastLogin = login_datetime.ToString("yyyy/MM/dd HH:mm:ss");
            }

            // An access token is taken from the response only when none was stored; an existing
            // token is kept as it is.
            if (acccessToken == "")
            {
                loginsetting.accessToken = baseInfo.token;
            }

            // The settings are saved on every successful login, even when neither branch above
            // changed anything.
            settingAction.save(loginsetting);

            // Returns true when the server sends no UUID or the same UUID as stored. For example,
            // with "abc" stored, a returned "" or "abc" gives true and "xyz" gives false.
            return baseInfo.uuid == string.Empty || baseInfo.uuid == loginsetting.uuid;
        }

        /// <summary>
        /// パスワード再発行処理を実行する
        /// </summary>
        /// <param name="mail"></param>
        public static void RequestRepassword(string mail)
        {
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            var hash = BaseUtil.GetHash(APP_KEY + SECRET_KEY + mail + date);

            string query = string.Format(
                 "app_key={0}&mail={1}&hash={2}&date={3}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(mail),
                 Uri.EscapeDataString(hash),
                 Uri.EscapeDataString(date)
                );

            var api_param = new ApiParam
            {
                request_url = REQUEST_REESSUE_URL,
                query = query,
                date = date,
                hash = hash
            };

            BaseInfo baseInfo = new BaseInfo();

            // The response is neither hash-checked nor returned here.
            RequestGetType(api_param, ref baseInfo, 1);
        }

        private static string GetIPAddress()
        {
            var hostName = System.Net.Dns.GetHostName();

            // Returns the first IPv4 address in the host's DNS entry, in the order the resolver
            // lists them. A host with no IPv4 address sends the literal fallback string as ip.
            foreach (var ipAddress in System.Net.Dns.GetHostEntry(hostName).AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipAddress.ToString();
                }
            }

            return "FailedToGetIPAddress";
        }
    }
}
