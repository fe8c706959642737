/*
 * Calls the user endpoints of the remote API to fetch, register and update the account. Each
 * method builds a timestamp and signs the request by hashing the app key, secret key, request
 * fields and timestamp together. It then sends a URL-encoded query through the BaseUtil request
 * helpers into a BaseInfo, and passes the returned hash and a locally recomputed one to CheckHash.
 * Access and login tokens come from the settings file through SettingAction. Registering stores
 * the tokens it receives and the mail address, and updating stores a changed mail address.
 */
using System;
using FontInstallerSetting;
using NordeRex.Model;

namespace NordeRex
{
    /// <summary>
    /// REQUEST_URL is resolved once for the class and serves both the GET in GetUserInfo and the
    /// POST in RegistUserinfo; UpdateUserinfo uses the separate "userupdate" address.
    /// </summary>
    class UserInfoUtil : BaseUtil
    {
        /// <summary>リクエストURL</summary>
        private static string REQUEST_URL = GetRequestURL("user");


        /// <summary>
        /// ユーザ情報取得
        /// </summary>
        /// <returns>UserInfo</returns>
        public static UserInfo GetUserInfo()
        {
            // 戻り値初期化
            UserInfo ret = new UserInfo();

            // 設定ファイルの参照準備
            var settingAction = new FontInstallerSetting.SettingAction();

            // 設定ファイルからLoginToken, AccessTokenの取得
            var settingType   = settingAction.Read();
            // Both tokens must already be in the settings file, for example as written by
            // RegistUserinfo. They are sent in the query and also joined into the request hash.
            var access_token  = settingType.accessToken;
            var login_token   = settingType.loginToken;

            // リクエスト日時
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");

            // ハッシュ
            string hash = BaseUtil.GetHash(BaseUtil.APP_KEY + BaseUtil.SECRET_KEY + access_token + login_token + now);

            // リクエストパラメータの組み立て
            string query = "app_key=" + Uri.EscapeDataString(BaseUtil.APP_KEY) +
                           "&token=" + Uri.EscapeDataString(access_token) +
                           "&login_token=" + Uri.EscapeDataString(login_token) +
                           "&hash=" + Uri.EscapeDataString(hash) +
                           "&date=" + Uri.EscapeDataString(now);

            // APIパラメータの設定
            ApiParam apiParm = new ApiParam();
            // The same timestamp goes into the hash input, the query and apiParm.date, so all
            // three agree. The K specifier appends the local offset, such as +09:00, which
            // EscapeDataString sends as %2B09%3A00.
            apiParm.request_url = REQUEST_URL;
            apiParm.query = query;
            apiParm.date = now;
            apiParm.hash = hash;

            // 応答情報の受取
            BaseInfo baseInfo = new BaseInfo();
            // A GET request whose response is written into baseInfo through the ref parameter. The
            // hash passed to CheckHash is recomputed from the app key, secret key, every user
            // field including buy_date and buy_shop, status and date. These are joined with no
            // separators in a fixed order, so adding or reordering a field changes the result.
            RequestGetType(apiParm, ref baseInfo, 1);

            // レスポンスチェック
            CheckHash(baseInfo.hash, BaseUtil.GetHash(baseInfo.app_key +
                                                      BaseUtil.SECRET_KEY +
                                                      baseInfo.user.company_name +
                                                      baseInfo.user.company_read +
                                                      baseInfo.user.section_name +
                                                      baseInfo.user.address +
                                                      baseInfo.user.user_name +
                                                      baseInfo.user.user_read +
                                                      baseInfo.user.tel +
                                                      baseInfo.user.post_number +
                                                      baseInfo.user.buy_date +
                                                      baseInfo.user.buy_shop +
                                                      baseInfo.user.mail +
                                                      baseInfo.status +
                                                      baseInfo.date));
            // 戻り値の上書き
            ret.CompanyName = baseInfo.user.company_name;
            // Only the contact fields and the deletion flag are copied, so the other UserInfo
            // members keep their defaults (empty strings, false). buy_date and buy_shop are part
            // of the hash but are dropped here.
            ret.CompanyNameYomi = baseInfo.user.company_read;
            ret.DepartmentName = baseInfo.user.section_name;
            ret.Address = baseInfo.user.address;
            ret.UserName = baseInfo.user.user_name;
            ret.UserNameYomi = baseInfo.user.user_read;
            ret.TelCode = baseInfo.user.tel;
            ret.PostalCode = baseInfo.user.post_number;
            ret.IDMailAddress = baseInfo.user.mail;
            // Any del_flag value other than 1 counts as not deleted.
            ret.IsDeleted = baseInfo.user.del_flag == 1;

            return ret;
        }

        /// <summary>
        /// ユーザ登録のリクエスト処理。
        /// </summary>
        /// <param name="user_info">ユーザ情報</param>
        public static void RegistUserinfo(UserInfo user_info)
        {
            // Registering needs no stored tokens: the request carries only the user's fields and
            // the app key, and the tokens come back in the response.
            string company_name = user_info.CompanyName;
            string company_name_kana = user_info.CompanyNameYomi;
            string section_name = user_info.DepartmentName;
            string address = user_info.Address;
            string user_name = user_info.UserName;
            string user_name_kana = user_info.UserNameYomi;
            string tel = user_info.TelCode;
            string post_code = user_info.PostalCode;
            string mail = user_info.IDMailAddress;
            // The password is hashed first, so the plain text enters neither the query nor the
            // request hash; the hashed form is both signed and sent.
            string password = BaseUtil.GetHash(user_info.Password);
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // The signed fields follow the query's order, with the secret key after the app key.
            // The secret itself is never placed in the query.
            string hash = BaseUtil.GetHash(BaseUtil.APP_KEY +
                                           BaseUtil.SECRET_KEY +
                                           company_name +
                                           company_name_kana +
                                           section_name +
                                           address +
                                           user_name +
                                           user_name_kana +
                                           tel +
                                           post_code +
                                           mail +
                                           password +
                                           now);

            // リクエストパラメータの組み立て
            string query = "app_key=" + Uri.EscapeDataString(BaseUtil.APP_KEY) +
                           "&company_name=" + Uri.EscapeDataString(company_name) +
                           "&company_read=" + Uri.EscapeDataString(company_name_kana) +
                           "&section_name=" + Uri.EscapeDataString(section_name) +
                           "&address=" + Uri.EscapeDataString(address) +
                           "&user_name=" + Uri.EscapeDataString(user_name) +
                           "&user_read=" + Uri.EscapeDataString(user_name_kana) +
                           "&tel=" + Uri.EscapeDataString(tel) +
                           "&post_number=" + Uri.EscapeDataString(post_code) +
                           "&mail=" + Uri.EscapeDataString(mail) +
                           "&password=" + Uri.EscapeDataString(password) +
                           "&hash=" + Uri.EscapeDataString(hash) +
                           "&date=" + Uri.EscapeDataString(now);
            // APIパラメータの設定
            ApiParam apiParm = new ApiParam();
            apiParm.request_url = REQUEST_URL;
            apiParm.query = query;
            apiParm.date = now;
            apiParm.hash = hash;

            // 応答情報の受取
            BaseInfo baseInfo = new BaseInfo();
            // A POST to the same address that GetUserInfo reads from. The returned token and
            // login_token are part of the recomputed hash passed to CheckHash, which runs before
            // they are stored.
            RequestPostType(apiParm, ref baseInfo, 1);

            // レスポンスチェック
            CheckHash(baseInfo.hash, BaseUtil.GetHash(baseInfo.app_key +
                                                      baseInfo.token +
                                                      baseInfo.login_token +
                                                      BaseUtil.SECRET_KEY +
                                                      baseInfo.status +
                                                      baseInfo.date));

            // 設定ファイルに取得したtoken情報を保存する
            var settingAction = new FontInstallerSetting.SettingAction();
            // The settings file is read only after the request and the check. It is then rewritten
            // with the new tokens and the registered mail address, and other settings are kept as
            // read.
            var settingType = settingAction.Read();
            settingType.accessToken = baseInfo.token;
            settingType.loginToken = baseInfo.login_token;
            settingType.lastLoginMailAddress = mail;

            settingAction.save(settingType);

        }

        /// <summary>
        /// ユーザ編集のリクエスト処理。
        /// </summary>
        /// <param name="user_info">ユーザ情報</param>
        public static void UpdateUserinfo(UserInfo user_info)
        {
            // 設定ファイルの参照準備
            var settingAction = new FontInstallerSetting.SettingAction();

            // 設定ファイルからLoginToken, AccessTokenの取得
            var settingType = settingAction.Read();
            // The stored tokens go into the query, but unlike in GetUserInfo they are not part of
            // the request hash.
            var access_token = settingType.accessToken;
            var login_token = settingType.loginToken;

            // ユーザ情報の取得
            string company_name = user_info.CompanyName;
            string company_name_kana = user_info.CompanyNameYomi;
            string section_name = user_info.DepartmentName;
            string address = user_info.Address;
            string user_name = user_info.UserName;
            string user_name_kana = user_info.UserNameYomi;
            string tel = user_info.TelCode;
            string post_code = user_info.PostalCode;
            string mail = user_info.IDMailAddress;
            // An empty Password sends an empty password field instead of a hash of the empty
            // string.
            string password = "";
            if (user_info.Password != "")
            {
                password = BaseUtil.GetHash(user_info.Password);
            }
            // The request hash leaves out both the tokens and the password, covering only the
            // keys, profile fields and timestamp.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");

            // ハッシュ
            string hash = BaseUtil.GetHash(BaseUtil.APP_KEY +
                                           BaseUtil.SECRET_KEY +
                                           company_name +
                                           company_name_kana +
                                           section_name +
                                           address +
                                           user_name +
                                           user_name_kana +
                                           tel +
                                           post_code +
                                           mail +
                                           now);

            // リクエストパラメータの組み立て
            string query = "app_key=" + Uri.EscapeDataString(BaseUtil.APP_KEY) +
                           "&token=" + Uri.EscapeDataString(access_token) +
                           "&login_token=" + Uri.EscapeDataString(login_token) +
                           "&company_name=" + Uri.EscapeDataString(company_name) +
                           "&company_read=" + Uri.EscapeDataString(company_name_kana) +
                           "&section_name=" + Uri.EscapeDataString(section_name) +
                           "&address=" + Uri.EscapeDataString(address) +
                           "&user_name=" + Uri.EscapeDataString(user_name) +
                           "&user_read=" + Uri.EscapeDataString(user_name_kana) +
                           "&tel=" + Uri.EscapeDataString(tel) +
                           "&post_number=" + Uri.EscapeDataString(post_code) +
                           "&mail=" + Uri.EscapeDataString(mail) +
                           "&password=" + Uri.EscapeDataString(password) +
                           "&hash=" + Uri.EscapeDataString(hash) +
                           "&date=" + Uri.EscapeDataString(now);

            // APIパラメータの設定
            ApiParam apiParm = new ApiParam();
            // Uses the userupdate address rather than REQUEST_URL.
            apiParm.request_url = GetRequestURL("userupdate");
            apiParm.query = query;
            apiParm.date = now;
            apiParm.hash = hash;

            // 応答情報の受取
            BaseInfo baseInfo = new BaseInfo();
            // The hash passed to CheckHash covers only the app key, secret key, status and date;
            // no user fields or tokens are included.
            RequestPostType(apiParm, ref baseInfo, 1);

            // レスポンスチェック
            CheckHash(baseInfo.hash, BaseUtil.GetHash(baseInfo.app_key +
                                                      BaseUtil.SECRET_KEY +
                                                      baseInfo.status +
                                                      baseInfo.date));
            

            // The settings file is rewritten only when the mail address changed, so
            // lastLoginMailAddress follows an edited login address while the tokens stay as they
            // were.
            if (settingType.lastLoginMailAddress != mail)
            {
                settingType.lastLoginMailAddress = mail;
                settingAction.save(settingType);
            }
        }

    }
}
