/*
 * Sends the activation endpoint's three requests: a GET that checks an existing serial token, and
 * POSTs that activate a serial or move it to an update serial. Each method reads the stored
 * settings anew and signs its query with a SHA-256 hash over the app key, secret key, access and
 * login tokens, a serial value and a timestamp. It sends the query through the base class helpers,
 * then rebuilds the reply's hash from a fixed list of fields. A failed status or hash match
 * surfaces as BadResponseException, so callers only see data that passed both checks.
 */
using System;
using System.Text.Json;

namespace NordeRex
{
    class ActivationUtil : BaseUtil
    {
        /// <summary>
        /// Built once at type initialization by appending "activation" directly to the configured
        /// base, so that base has to end with its own separator.
        /// </summary>
        readonly static string REQUEST_URL = GetRequestURL("activation");

        /// <summary>
        /// Returns true only when the uuid saved in settings equals the uuid the server returns for
        /// this serial token. The product fields are copied into product_info before that
        /// comparison, so they are updated even when the result is false.
        /// </summary>
        public static bool ConfirmProductLisenceInfo(Model.ProductInfo product_info)
        {
            FontInstallerSetting.SettingAction settingAction = new FontInstallerSetting.SettingAction();
            FontInstallerSetting.SettingType settingType = settingAction.Read();
            string access_token = settingType.accessToken;
            string login_token = settingType.loginToken;
            string serial_token = product_info.SerialToken;

            // "K" appends the local UTC offset. This one string feeds both the hash and the date
            // parameter, so they always agree.
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // Plain concatenation with no separators, so the order of the parts is part of the
            // signed value and any reordering changes the hash.
            string hash = GetHash(APP_KEY + SECRET_KEY + access_token + login_token + serial_token + date);

            // Uri.EscapeDataString throws ArgumentNullException on null, so both tokens and the
            // serial token must be non-null here.
            string query = string.Format("app_key={0}&token={1}&login_token={2}&serial_token={3}&hash={4}&date={5}",
                Uri.EscapeDataString(APP_KEY),
                Uri.EscapeDataString(access_token),
                Uri.EscapeDataString(login_token),
                Uri.EscapeDataString(serial_token),
                Uri.EscapeDataString(hash),
                Uri.EscapeDataString(date)
                );

            ApiParam apiParam = new ApiParam();
            apiParam.request_url = REQUEST_URL;
            apiParam.query = query;
            apiParam.date = date;
            apiParam.hash = hash;
            BaseInfo resData = new BaseInfo();
            // One attempt only, as the retry count defaults to 1. A network error, a non-success
            // status or unreadable JSON throws out of this method.
            RequestGetType(apiParam, ref resData);
            //ハッシュの照合
            CheckHash(resData.hash, GetHash(resData.app_key + SECRET_KEY + resData.status + resData.activate_date + resData.install_count +
                                                resData.font_type + resData.buy_date + resData.buy_shop + resData.uuid + resData.product_update_date + resData.date));
            // Reached only after the hash check passes. A null field in the reply is concatenated
            // as empty text when the hash is rebuilt.
            product_info.ActivateDate = resData.activate_date;
            product_info.InstallCount = resData.install_count;
            product_info.OS = resData.os;
            product_info.FontType = resData.font_type;
            product_info.BuyDate = resData.buy_date;
            product_info.BuyShop = resData.buy_shop;
            product_info.ProductUpdateDate = resData.product_update_date;
            // Only the integer 1 maps to true; 0, a missing field (left at 0) or any other number
            // gives false.
            product_info.serialDelFlag = resData.serial_del_flag == 1;

            // uuidチェック
            if (settingType.uuid.Equals(resData.uuid)) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Activates serialNo on the server and returns the serial token it issues. purchaseDate
        /// must parse with DateTime.Parse under the current culture, or a FormatException is thrown
        /// before any request is made.
        /// </summary>
        public static string RequestProductActivation(string serialNo, string fontType, string purchaseDate, string purchaseShop)
		{
            FontInstallerSetting.SettingAction settingAction = new FontInstallerSetting.SettingAction();
            FontInstallerSetting.SettingType settingType = settingAction.Read();
            string access_token = settingType.accessToken;
            string login_token = settingType.loginToken;
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");

            DateTime d = DateTime.Parse(purchaseDate);
            // Drops the time of day and marks the value as local, so a purchase at 15:42 is sent
            // as 00:00:00 of the same day with the machine's offset.
            DateTime d2 = new DateTime(d.Year, d.Month, d.Day, 0, 0, 0, DateTimeKind.Local);
            string buy_date = d2.ToString("yyyy-MM-dd HH:mm:ssK");

            // Same shape as the signature in ConfirmProductLisenceInfo, with the plain serial
            // number in place of the serial token.
            string hash = GetHash(APP_KEY + SECRET_KEY + access_token + login_token + serialNo + date);

            //POSTをする
            string query = string.Format("app_key={0}&token={1}&login_token={2}&serial={3}&font_type={4}&os={5}&buy_date={6}&buy_shop={7}&uuid={8}&hash={9}&date={10}",
                    Uri.EscapeDataString(APP_KEY),
                    Uri.EscapeDataString(access_token),
                    Uri.EscapeDataString(login_token),
                    Uri.EscapeDataString(serialNo),
                    Uri.EscapeDataString(fontType),
                    Uri.EscapeDataString("Windows"),
                    Uri.EscapeDataString(buy_date),
                    Uri.EscapeDataString(purchaseShop),
                    Uri.EscapeDataString(settingType.uuid),
                    Uri.EscapeDataString(hash),
                    Uri.EscapeDataString(date)
                    );

            ApiParam apiParam = new ApiParam();
            apiParam.request_url = REQUEST_URL;
            apiParam.query = query;
            apiParam.date = date;
            apiParam.hash = hash;
            BaseInfo resData = new BaseInfo();
            // POST sends the query as a form-encoded body rather than on the URL.
            RequestPostType(apiParam, ref resData);
            //ハッシュの照合
            CheckHash(resData.hash, GetHash(resData.app_key + SECRET_KEY + resData.status + resData.serial_token + resData.login_token + resData.activate_date +
                                                resData.install_count + resData.font_type + resData.date));
            // The activation reply is checked over a different field list than the confirmation
            // reply, one that includes serial_token and login_token, so the token returned here
            // has passed the hash check.
            return resData.serial_token;
        }


        /// <summary>
        /// Asks the server to move serialNo onto updateSerial and returns the serial token from the
        /// reply. The request is signed over serialNo, not updateSerial.
        /// </summary>
        public static string RequestProductUpdate(string serialNo, string updateSerial)
        {
            FontInstallerSetting.SettingAction settingAction = new FontInstallerSetting.SettingAction();
            FontInstallerSetting.SettingType settingType = settingAction.Read();
            string access_token = settingType.accessToken;
            string login_token = settingType.loginToken;
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");

            // font_type, os, buy_date, buy_shop and uuid in the query below are sent as keys with
            // empty values.
            string hash = GetHash(APP_KEY + SECRET_KEY + access_token + login_token + serialNo + date);

            //POSTをする
            string query = string.Format("app_key={0}&token={1}&login_token={2}&serial={3}&update_serial={4}&font_type={5}&os={6}&buy_date={7}&buy_shop={8}&uuid={9}&hash={10}&date={11}",
                    Uri.EscapeDataString(APP_KEY),
                    Uri.EscapeDataString(access_token),
                    Uri.EscapeDataString(login_token),
                    Uri.EscapeDataString(serialNo),
                    Uri.EscapeDataString(updateSerial),
                    Uri.EscapeDataString(string.Empty),
                    Uri.EscapeDataString(string.Empty),
                    Uri.EscapeDataString(string.Empty),
                    Uri.EscapeDataString(string.Empty),
                    Uri.EscapeDataString(string.Empty),
                    Uri.EscapeDataString(hash),
                    Uri.EscapeDataString(date)
                    );

            ApiParam apiParam = new ApiParam();
            apiParam.request_url = REQUEST_URL;
            apiParam.query = query;
            apiParam.date = date;
            apiParam.hash = hash;
            BaseInfo resData = new BaseInfo();
            RequestPostType(apiParam, ref resData);
            //ハッシュの照合
            CheckHash(resData.hash, GetHash(resData.app_key + SECRET_KEY + resData.status + resData.serial_token + resData.login_token + resData.activate_date +
                                                resData.install_count + resData.font_type + resData.date));
            // Same reply check as RequestProductActivation, so the update reply must carry the
            // same signed fields.
            return resData.serial_token;
        }
    }
}
