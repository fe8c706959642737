/*
 * Calls the server's font-license endpoints. GetProductLisence fetches a product's license and
 * font list for a serial token and maps it into a ProductInfo. The two SelectFont overloads send
 * font choices back. Each call reads the stored settings for the access and login tokens, signs
 * the query with a hash over fixed keys and the current time, and sends it through BaseUtil's
 * request helpers. It then verifies the response with CheckHash against a hash rebuilt from the
 * returned fields. The list overload posts to the "fonts" URL, and the single-name overload posts
 * to "fontcollection" with a delete flag.
 */
using NordeRex.Model;
using System;
using System.Windows.Forms;
using static NordeRex.BaseUtil;

namespace NordeRex
{
    class FontUtil : BaseUtil
    {
        // フォントライセンスのURL
        private static string REQUEST_URL = BaseUtil.GetRequestURL("fonts");

        /// <summary>
        /// フォントライセンスを取得
        /// </summary>
        /// <param name="serialToken"></param>
        /// <returns></returns>
        public static ProductInfo GetProductLisence(string serialToken)
        {
            ProductInfo productInfo = new ProductInfo();
            var settingAction = new FontInstallerSetting.SettingAction();
            // The tokens and UUID are reread from the stored settings on every call. A null value
            // among them makes Uri.EscapeDataString throw ArgumentNullException when the query is
            // built.
            var loginsetting = settingAction.Read();
            var acccessToken = loginsetting.accessToken;
            var loginToken = loginsetting.loginToken;
            var uuid = loginsetting.uuid;
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // Here the access token sits between APP_KEY and SECRET_KEY in the hash input, unlike
            // the order used by the SelectFont requests.
            var hash = BaseUtil.GetHash(APP_KEY + acccessToken + SECRET_KEY + date);

            string query = string.Format(
                 "app_key={0}&token={1}&login_token={2}&serial_token={3}&uuid={4}&hash={5}&date={6}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(acccessToken),
                 Uri.EscapeDataString(loginToken),
                 Uri.EscapeDataString(serialToken),
                 Uri.EscapeDataString(uuid),
                 Uri.EscapeDataString(hash),
                 Uri.EscapeDataString(date)
                );

            var api_param = new ApiParam
            {
                request_url = REQUEST_URL,
                query = query,
                date = date,
                hash = hash
            };

            BaseInfo base_info = new BaseInfo();

            RequestGetType(api_param, ref base_info, 1);
            // The verification string is the product fields in fixed order, followed by six fields
            // of each font. Non-string values are appended in their default string form, so the
            // server must format and order them identically.
            var new_hash = base_info.app_key + SECRET_KEY + base_info.product.product_name + base_info.product.fonts_limit + base_info.product.font_used + base_info.product.expiration_limit + base_info.product.font_type + base_info.product.salt + base_info.product.update_date;
            foreach (var font in base_info.product.fonts.Values)
            {
                new_hash += font.font_name;
                new_hash += font.font_file_name;
                new_hash += font.type_face;
                new_hash += font.font_type;
                new_hash += font.selected;
                new_hash += font.update_date;
            }
            // GetHash is applied only after all font fields are appended. The server's hash must
            // therefore cover the product and every font in one string.
            CheckHash(base_info.hash, GetHash(new_hash));


            // The response is copied field by field into the display model, and only after the
            // hash check above has run.
            productInfo.ProductName = base_info.product.product_name;
            // FONTS_UNLIMITED_COUNT is shown as FONTS_UNLIMITED_TEXT.
            productInfo.FontsLimit = base_info.product.fonts_limit == ProductInfo.FONTS_UNLIMITED_COUNT ? ProductInfo.FONTS_UNLIMITED_TEXT : base_info.product.fonts_limit;
            productInfo.FontsUsed = base_info.product.font_used;
            productInfo.ExpirationLimit = base_info.product.expiration_limit;
            productInfo.TimeLimitOver = base_info.product.time_limit_over;
            productInfo.FontType = base_info.product.font_type;
            productInfo.ProductUpdateDate = base_info.product.update_date;

            productInfo.Hash = base_info.hash;
            productInfo.RequestDate = base_info.date;
            productInfo.Salt = base_info.product.salt;
            productInfo.SerialToken = serialToken;
            // Each delete flag is true only when the value is exactly 1. Any other value, such as
            // 0 or 2, counts as not deleted.
            productInfo.serialDelFlag = base_info.product.serial_del_flag == 1;
            productInfo.productDelFlag = base_info.product.product_del_flag == 1;

            // The array length equals the number of fonts, and each dictionary key, not the
            // enumeration order, decides a font's slot.
            ProductInfo.FontInfo[] fontInfos = new ProductInfo.FontInfo[base_info.product.fonts.Count];

            foreach (var font in base_info.product.fonts)
            {
                ProductInfo.FontInfo fontInfo = new ProductInfo.FontInfo();

                fontInfo.FontFileName = font.Value.font_file_name;
                fontInfo.FontName = font.Value.font_name;
                fontInfo.Typeface = font.Value.type_face;
                fontInfo.FontType = font.Value.font_type;
                fontInfo.Selected = font.Value.selected;
                fontInfo.Active = font.Value.active;
                fontInfo.Salt = font.Value.salt;
                fontInfo.UpdateDate = font.Value.update_date;

                // Each key must be a decimal index from 0 to Count-1. For example, keys
                // "0","1","2" fill all three slots, a key of "3" among three fonts throws
                // IndexOutOfRangeException, and a non-numeric key throws FormatException.
                fontInfos[int.Parse(font.Key)] = fontInfo;
            }
            productInfo.FontInfos = fontInfos;

            return productInfo;
        }

        /// <summary>
        /// rootに反映したいフォントを渡す
        /// </summary>
        /// <param name="product_info"></param>
        public static void SelectFont(ProductInfo product_info)
        {
            // Joins every font name with commas, for example A, B and C become "A,B,C"; an empty
            // FontInfos sends an empty font_list.
            var fontNameList = "";
            foreach (var item in product_info.FontInfos)
            {
                if (fontNameList != "")
                {
                    fontNameList += ",";
                }
                fontNameList += item.FontName;
            }

            var settingAction = new FontInstallerSetting.SettingAction();
            var loginsetting = settingAction.Read();
            var acccessToken = loginsetting.accessToken;
            var loginToken = loginsetting.loginToken;
            var serialToken = product_info.SerialToken;
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // The hash input is APP_KEY, SECRET_KEY, access token, login token, the serial token
            // twice, then date. The server must rebuild this exact sequence.
            var hash = BaseUtil.GetHash(APP_KEY + SECRET_KEY + acccessToken + loginToken + serialToken + serialToken + date);

            string query = string.Format(
                 "app_key={0}&token={1}&login_token={2}&serial_token={3}&font_list={4}&hash={5}&date={6}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(acccessToken),
                 Uri.EscapeDataString(loginToken),
                 Uri.EscapeDataString(serialToken),
                 Uri.EscapeDataString(fontNameList),
                 Uri.EscapeDataString(hash),
                 Uri.EscapeDataString(date)
                );

            var api_param = new ApiParam
            {
                request_url = REQUEST_URL,
                query = query,
                date = date,
                hash = hash
            };

            BaseInfo base_info = new BaseInfo();

            RequestPostType(api_param, ref base_info, 3);
            // For this endpoint only status and date are covered by the response hash; no font
            // data is returned.
            var new_hash = GetHash(base_info.app_key + SECRET_KEY + base_info.status + base_info.date);
            CheckHash(base_info.hash, new_hash);
        }

        public static void SelectFont(string fontName, string serialToken, bool delFlg = false)
        {
            var settingAction = new FontInstallerSetting.SettingAction();
            var loginsetting = settingAction.Read();
            var acccessToken = loginsetting.accessToken;
            var loginToken = loginsetting.loginToken;
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            var hash = BaseUtil.GetHash(APP_KEY + SECRET_KEY + acccessToken + loginToken + serialToken + serialToken + date);

            // Placeholder {7} for del_flg appears before {4} but is filled by the last argument.
            // It is "1" when delFlg is true and "0" otherwise, and it is left unescaped because it
            // is always one of these two digits.
            string query = string.Format(
                 "app_key={0}&token={1}&login_token={2}&serial_token={3}&del_flg={7}&font_list={4}&hash={5}&date={6}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(acccessToken),
                 Uri.EscapeDataString(loginToken),
                 Uri.EscapeDataString(serialToken),
                 Uri.EscapeDataString(fontName),
                 Uri.EscapeDataString(hash),
                 Uri.EscapeDataString(date),
                 delFlg?"1":"0"
                );

            // This overload posts to the "fontcollection" URL rather than the "fonts" URL held in
            // REQUEST_URL.
            var api_param = new ApiParam
            {
                request_url = BaseUtil.GetRequestURL("fontcollection"),
                query = query,
                date = date,
                hash = hash
            };

            BaseInfo base_info = new BaseInfo();

            RequestPostType(api_param, ref base_info, 1);
            var new_hash = GetHash(base_info.app_key + SECRET_KEY + base_info.status + base_info.date);
            CheckHash(base_info.hash, new_hash);
        }
    }
}
