/*
 * Downloads a product's font files from the server and installs them. DownloadFont signs a request
 * with the app key, secret and current time and sends it through RequestGetType, then checks the
 * response hash. For each name/data pair in the response it decodes the data and hands it to
 * FontsDecrypt.DecryptFontData, which unzips the files into Setting.pendingUpdatePath. It then
 * caches the zip and passes each waiting file to FontInstallWithRegistry.RegisterFont, resetting
 * the install folder's ACL after each one. Failures surface as DownloadFontException, or as
 * MoveFontException from the file move inside RegisterFont.
 */
using System.Drawing;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using Microsoft.Win32;


namespace NordeRex
{
    class FontResourceUtil : BaseUtil
    {
        // フォントを取得するURL
        private static string REQUEST_URL = BaseUtil.GetRequestURL("fontfile");

        /// <summary>
        /// フォントをダウンロードする
        /// </summary>
        /// <param name="id">フォント名</param>
        public static void DownloadFont(FontInstallerSetting.SettingType config, string id, string serial_token, string product_salt, string update_date, string font_type)
        {
            var token = config.accessToken;
            var login_token = config.loginToken;
            // The K specifier appends the local UTC offset, so the server sees the client's time
            // zone along with the time.
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // The request hash is APP_KEY + SECRET_KEY + date in that order, and the server must
            // rebuild it from the same fields.
            var hash = BaseUtil.GetHash(APP_KEY + SECRET_KEY + date);

            string query = string.Format(
                 "app_key={0}&token={1}&login_token={2}&serial_token={3}&id={4}&hash={5}&date={6}",
                 Uri.EscapeDataString(APP_KEY),
                 Uri.EscapeDataString(token),
                 Uri.EscapeDataString(login_token),
                 Uri.EscapeDataString(serial_token),
                 Uri.EscapeDataString(id),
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

            BaseInfo baseInfo = new BaseInfo();

            RequestGetType(api_param, ref baseInfo, 3);
            // The fields are concatenated in a fixed order: app_key, secret, status, both file
            // lists, then date. Any change to this order makes CheckHash compare against a
            // different value.
            var new_hash = GetHash(baseInfo.app_key + SECRET_KEY + baseInfo.status + baseInfo.font_file_name + baseInfo.font_file_data + baseInfo.date);
            CheckHash(baseInfo.hash, new_hash);

            // Names and data pair up by index. For example, "a|b" with "X|Y" gives two files,
            // while "a|b" with "X" fails the length check below.
            string[] fileNameList = baseInfo.font_file_name.Split('|');
            string[] fileDataList = baseInfo.font_file_data.Split('|');

            if (fileNameList.Length != fileDataList.Length)
            {
                throw new DownloadFontException("取得したフォント名の数と受信したデータの数が一致しません");
            }
            Trace.WriteLine($"font_file_name:{baseInfo.font_file_name}");

            // 登録名の番号はこのダウンロードで登録したファイルの通し番号
            int count = 0;
            for (int i = 0; i < fileNameList.Length; i++)
            {
                string fontFileName = fileNameList[i];
                string fontFileData = fileDataList[i];

                // Each data item is Base64 text whose UTF-8 decoding is itself Base64. That inner
                // string is what DecryptFontData stores and later decodes to cipher bytes.
                var enc = new MyBase64str("UTF-8");

                string base64FontData = enc.Decode(fontFileData);

                // Returns the name of the decrypted zip, or an empty string if any step inside
                // failed, which ends the download before anything is cached or registered.
                string dectypted_filename = FontsDecrypt.DecryptFontData(base64FontData, product_salt, fontFileName);
                if (string.IsNullOrEmpty(dectypted_filename))
                {
                    throw new DownloadFontException("フォントファイルの復号に失敗しました");
                }

                // PELSALIA/Font/キャッシュ 以下にキャッシュファイルをコピー
                FontInstallerSetting.SettingAction.SetCatchZipFile(config, serial_token, id, dectypted_filename);

                // Every file in the pending-update folder is registered, each under the next
                // number, so the several files of one archive keep registry names of their own.
                string[] filePaths = Directory.GetFiles(Setting.pendingUpdatePath, "*.*", SearchOption.TopDirectoryOnly);

                foreach (var filepath in filePaths)
                {
                    // The registry value name is id + font_type + count, which UnRegisterFont later
                    // rebuilds with its own counter; the two numberings must stay in step.
                    FontInstallWithRegistry.RegisterFont(filepath, id, count++, font_type);

                    // 登録時にレジストリアクセスに関して切でタイミングがあったので、レジストリ登録時にACLを変更するように修正
                    FontInstallWithRegistry.ChangeACL();
                }
            }
        }

        // BASE64エンコード・デコード
        public class MyBase64str
        {
            private readonly System.Text.Encoding enc;
            /// <summary>
            /// encStr is an encoding name for Encoding.GetEncoding, such as the "UTF-8" used above;
            /// an unknown name throws there.
            /// </summary>
            public MyBase64str(string encStr)
            {
                enc = System.Text.Encoding.GetEncoding(encStr);
            }

            public string Encode(string str)
            {
                return Convert.ToBase64String(enc.GetBytes(str));
            }

            /// <summary>
            /// This reverses Encode: Base64 text becomes bytes, then text in the chosen encoding.
            /// Input that is not valid Base64 throws FormatException.
            /// </summary>
            public string Decode(string str)
            {
                return enc.GetString(Convert.FromBase64String(str));
            }
        }
    }


    /// <summary>
    /// Message is overridden with a get-only property set in the constructor, so the text reported
    /// is exactly the string passed in.
    /// </summary>
    internal class DownloadFontException : Exception
    {
        public override string Message { get; }
        public DownloadFontException(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// FontInstallWithRegistry.MoveFile throws this with only the caught exception's message. The
    /// original exception is not attached as InnerException.
    /// </summary>
    internal class MoveFontException : Exception
    {
        public override string Message { get; }
        public MoveFontException(string message)
        {
            Message = message;
        }
    }
}
