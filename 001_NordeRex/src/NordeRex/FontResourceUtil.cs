/*
 * Downloads a product's font files from the fontfile endpoint and installs them. The reply lists
 * file names and Base64 data as two '|'-joined strings that must pair up one to one. Each data
 * item is decoded and handed to FontsDecrypt.DecryptFontData with the product salt, and the result
 * goes to SettingAction.SetCatchZipFile. After that, every file in the pending-update folder is
 * registered through FontInstallWithRegistry. A count mismatch or a failed decryption throws
 * DownloadFontException.
 */
using FontInstallerSetting;
using System;
using System.IO;
using System.Text;

namespace NordeRex
{
    class FontResourceUtil : BaseUtil
    {
		readonly static string REQUEST_URL = GetRequestURL("fontfile");
        /// <summary>
        /// Converts between text and Base64 through the named encoding. Decode throws
        /// FormatException on input that is not valid Base64.
        /// </summary>
        public class MyBase64str
        {
            private readonly Encoding enc;

            public MyBase64str(string encStr)
            {
                enc = Encoding.GetEncoding(encStr);
            }
            public string Encode(string str)
            {
                return Convert.ToBase64String(enc.GetBytes(str));
            }
            public string Decode(string str)
            {
                return enc.GetString(Convert.FromBase64String(str));
            }
        }

        public static void DownloadFont(SettingType config, string id, string serial_token, string product_salt, string update_date, string font_type)
        {
            string access_token = config.accessToken;
            string login_token = config.loginToken;
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            // Unlike the activation requests, this signature covers only the app key, secret key
            // and date.
            string hash = GetHash(APP_KEY + SECRET_KEY + date);

            string query = string.Format("app_key={0}&token={1}&login_token={2}&serial_token={3}&id={4}&hash={5}&date={6}",
                    Uri.EscapeDataString(APP_KEY),
                    Uri.EscapeDataString(access_token),
                    Uri.EscapeDataString(login_token),
                    Uri.EscapeDataString(serial_token),
                    Uri.EscapeDataString(id),
                    Uri.EscapeDataString(hash),
                    Uri.EscapeDataString(date)
                    );

            ApiParam apiParam = new ApiParam();
            apiParam.request_url = REQUEST_URL;
            apiParam.query = query;
            apiParam.date = date;
            apiParam.hash = hash;
            BaseInfo resData = new BaseInfo();
            // Three attempts, so a failing download waits up to 6 seconds in all between tries
            // before the last error is thrown.
            RequestGetType(apiParam, ref resData, 3);
            string resDataHash = GetHash(resData.app_key + SECRET_KEY + resData.status + resData.font_file_name + resData.font_file_data + resData.date);
            //ハッシュの照合
            CheckHash(resData.hash, resDataHash);


            //表示名
            string[] font_file_names = resData.font_file_name.Split('|');
            //データ
            string[] font_file_datas = resData.font_file_data.Split('|');

            // Example: names "a|b" with a single data item give 2 against 1 and throw before
            // anything is installed.
            if (font_file_names.Length != font_file_datas.Length)
            {
                throw new DownloadFontException("取得したフォント名の数と受信したデータの数が一致しません");
            }
            System.Diagnostics.Trace.WriteLine(string.Format("font_file_name:{0}", resData.font_file_name));
            // 登録名の番号はこのダウンロードで登録したファイルの通し番号（UnRegisterFont の番号と揃う）
            int count = 0;
            for (int j = 0; j < font_file_names.Length; j++)
            {
                string file_name = font_file_names[j];
                string file_data = font_file_datas[j];

                //Base64文字列から元に戻す処理を追加
                var b64str = new MyBase64str("UTF-8");
                // Each item is Base64 of UTF-8 text, and that text is what DecryptFontData
                // receives along with the product salt and the file's name.
                string data = b64str.Decode(file_data);
                var zipFileName = FontsDecrypt.DecryptFontData(data, product_salt, file_name);
                if (string.IsNullOrEmpty(zipFileName))
                {
                    throw new DownloadFontException("フォントファイルの復号に失敗しました");
                }

                // Runs before the folder scan below, which picks up whatever the pending-update
                // folder holds at that point.
                FontInstallerSetting.SettingAction.SetCatchZipFile(config, serial_token, id, zipFileName);
                // Registers every file in the pending folder, each under the next number, so
                // several files of one archive get registry names of their own.
                string[] tempFiles = Directory.GetFiles(Setting.pendingUpdatePath, "*.*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string file in tempFiles)
                {
                    // count is declared outside the loop over archives, so numbering continues
                    // across them: archives yielding 2 files and then 1 register as 0, 1 and 2.
                    FontInstallWithRegistry.RegisterFont(file, id, count++, font_type);
                    // Runs once per registered file, rewriting the install folder's rules each
                    // time.
                    FontInstallWithRegistry.ChangeACL();
                }
            }

        }
    }
    /// <summary>
    /// Overrides Message with a value set once in the constructor, so the base Exception message is
    /// not used.
    /// </summary>
    class DownloadFontException : Exception
    {

        public override string Message
        {
            get;
        }
        public DownloadFontException(string message)
        {
            this.Message = message;
        }
    }
}
