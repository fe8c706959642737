/*
 * Keeps the installer's settings in one XML file, named by FileName under Setting.BasePath, and
 * reads and writes the SettingType tree with XmlSerializer. The instance methods create, read,
 * overwrite and delete the whole file. Of the static helpers, SetProduct and getSerialDataPoint
 * load the file themselves, and SetProduct also saves it. The other helpers edit a SettingType the
 * caller already loaded, and the caller must still save it. SettingType holds product entries,
 * found by serial number or serial token, and each product holds per-font entries found by font
 * name.
 */
using NordeRex;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace FontInstallerSetting
{
    public class SettingAction
    {
        //デフォルトファイル名
        private string FileName = "config.xml";

        /// <summary>
        /// Writes a default settings file only when none exists, so an existing file and its tokens
        /// are never overwritten. The new file gets a fresh UUID, empty tokens and login fields,
        /// and the launch time in yyyy/MM/dd HH:mm:ss form.
        /// </summary>
        public void create()
        {
            //設定ファイルがなければ作成する
            if (File.Exists(string.Format(@"{0}\{1}", Setting.BasePath, FileName)) == false)
            {
                SettingType settingType = new SettingType();
                settingType.CreateNewUUID();
                settingType.appKey = @"YOUR_APP_KEY";
                settingType.secretKey = @"YOUR_SECRET_KEY";
                settingType.accessToken = @"";
                settingType.loginToken = @"";
                settingType.productInfos = null;
                settingType.lastLoginMailAddress = string.Empty;
                settingType.lastLogin = string.Empty;
                settingType.lastAppLaunch = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                this.save(settingType);
            }
        }

        /// <summary>
        /// Returns null when the file is absent, so callers can tell "no settings yet" apart from
        /// an empty product list. If the file is present but is not valid XML for SettingType,
        /// Deserialize throws.
        /// </summary>
        public SettingType Read()
        {
            string settingPath = string.Format(@"{0}\{1}", Setting.BasePath, FileName);
            if (File.Exists(settingPath) == false)
            {
                return null;
            }

            using FileStream fs = new FileStream(settingPath, FileMode.Open);

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingType));
            SettingType returnValue = (SettingType)xmlSerializer.Deserialize(fs);

            fs.Close();

            return returnValue;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file or creates a new one, so each save replaces
        /// the whole document with config. Closing the writer also closes the underlying
        /// FileStream.
        /// </summary>
        public void save(SettingType config)
        {
            FileStream fileStream = new FileStream(string.Format(@"{0}\{1}", Setting.BasePath, FileName), FileMode.Create);

            StreamWriter retWriter = new StreamWriter(fileStream, System.Text.Encoding.UTF8);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SettingType));
            xmlSerializer.Serialize(retWriter, config);

            retWriter.Flush();
            retWriter.Close();
        }

        /// <summary>
        /// Returns true only when a file existed and was deleted. The read-only attribute is
        /// cleared first because FileInfo.Delete refuses read-only files.
        /// </summary>
        public bool delete()
        {
            string settingPath = string.Format(@"{0}\{1}", Setting.BasePath, FileName);
            if (File.Exists(settingPath) == true)
            {
                FileInfo fi = new FileInfo(settingPath);
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                    fi.Attributes = FileAttributes.Normal;
                }
                fi.Delete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 1.0.0.1　製品情報の追加または置き換え
        /// </summary>
        /// <param name="productInfo"></param>
        public static void SetProduct(SettingType.ProductInfo productInfo)
        {
            // Nothing is written when no settings file exists. The lookup below reads the file a
            // second time, so the index it returns refers to the same stored order as config.
            var access = new SettingAction();
            // 読込
            var config = access.Read();
            if (config != null)
            {
                // 既存データ確認
                var n = getSerialDataPoint(productInfo.serialNo);

                // 既存データが存在する場合は置き換え
                if (n != -1) {
                    // A replaced entry keeps the font list already stored for that serial, and
                    // whatever fontInfos the caller passed is discarded.
                    productInfo.fontInfos = config.productInfos[n].fontInfos;
                    config.productInfos[n] = productInfo;
                } else {
                    // 無ければ追加
                    System.Array.Resize(ref config.productInfos, config.productInfos.Length + 1);
                    // A new entry starts with no fonts. Example: with two stored products and an
                    // unknown serial, the array grows to three and the product lands at index 2.
                    productInfo.fontInfos = new SettingType.FontInfo[] { };
                    config.productInfos[config.productInfos.Length - 1] = productInfo;
                }

                // 保存
                access.save(config);
            }
        }

        /// <summary>
        /// 1.0.0.1追加　シリアル番号からのデータ位置取得
        /// </summary>
        /// <param name="serialNo"></param>
        /// <returns>取得失敗時は-1</returns>
        public static int getSerialDataPoint(string serialNo)
        {
            // Loads its own copy of the file. It returns the index of the first entry whose
            // serialNo equals serialNo by ordinal string comparison, or -1 when the file is
            // missing or nothing matches.
            var access = new SettingAction();
            // 読込
            var config = access.Read();
            if (config != null)
            {
                // 既存データ確認
                for (var i = 0; i < config.productInfos.Length; i++)
                {
                    if (config.productInfos[i].serialNo == serialNo)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// ローカルにあるフォントの更新日時取得（条件はシリアルトークンとフォント名）
        /// </summary>
        /// <param name="config"></param>
        /// <param name="serial_token"></param>
        /// <param name="font_name"></param>
        /// <returns></returns>
        public static string GetLocalFontUpdateTime(
            SettingType config,
            string serial_token,
            string font_name)
        {
            // Only the first product with a matching serialToken is searched. Null comes back when
            // no product matches or when the font name is not in that product's list.
            var productInfos = config.productInfos;

            var fontInfo = productInfos
                .Where(r => r.serialToken == serial_token)
                .Select(r => r.fontInfos)
                .FirstOrDefault();

            if (fontInfo == null) return null;

            var fontUpdateTime = fontInfo
                .Where(r => r.fontName == font_name)
                .Select(r => r.fontUpdateTime)
                .FirstOrDefault();

            return fontUpdateTime;
        }

        public static void SetLocalFontUpdateTime(
            SettingType config,
            NordeRex.Model.ProductInfo p,
            NordeRex.Model.ProductInfo.FontInfo f)
        {
            // Edits config in memory only, so the caller must save it. A null config, no matching
            // token or no matching font makes the method do nothing.
            var productInfo = config?.productInfos?.Where(r => r.serialToken == p.SerialToken).FirstOrDefault();
            SettingType.FontInfo fontInfo = productInfo?.fontInfos?.Where(r => r.fontName == f.FontName).FirstOrDefault();

            if (fontInfo != null)
            {
                fontInfo.fontUpdateTime = f.UpdateDate;
            }
        }

        public static void SetCatchZipFile(
            SettingType config, 
            string serialToken, 
            string fontName, 
            string zipFileName)
        {
            // Also works in memory: the new file name is recorded in config but not saved here.
            var productInfo = config?.productInfos?.Where(r => r.serialToken == serialToken).FirstOrDefault();
            var fontInfo = productInfo?.fontInfos?.Where(r => r.fontName == fontName).FirstOrDefault();
            
            if (fontInfo != null)
            {
                // The previously recorded zip in Setting.cachePath is deleted before the new name
                // replaces it, because each font records only one cached zip name.
                if (!string.IsNullOrEmpty(fontInfo.catchZipFile))
                {
                    File.Delete(Path.Combine(Setting.cachePath, fontInfo.catchZipFile));
                }
                fontInfo.catchZipFile = zipFileName;
            }
        }
    }

    // Ｔの拡張メソッドの集合
    public static class Extensions
    {
        /// <summary> 配列に要素を追加した新しい配列を返す </summary>
        public static T[] Append<T>(this T[] array, T item)
        {
            // A null array is treated as empty, giving a one-element result.
            if (array == null)
            {
                return new T[] { item };
            }

            // The input is never modified; e.g. [a, b] with c yields a new [a, b, c], so callers
            // must keep the returned array.
            T[] result = new T[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = item;
            return result;
        }
    }

    /// <summary>
    /// Root element of the settings file. Each public field is written as an element, using the
    /// XmlElement name where one is given.
    /// </summary>
    [XmlRoot("FontInstaller")]
    public class SettingType
    {
        /// <summary>
        /// Stored as the uuid element. Read it through the uuid property, which fills it in when it
        /// is empty.
        /// </summary>
        [XmlElement("uuid")]
        public string myAppGUID;

        [XmlElement("appKey")]
        public string appKey;

        [XmlElement("secretKey")]
        public string secretKey;

        [XmlElement("accessToken")]
        public string accessToken;

        [XmlElement("loginToken")]
        public string loginToken;

        [XmlElement("updateTime")]
        public System.TimeSpan updateTime;

        [XmlElement("lastLoginMailAddress")]
        public string lastLoginMailAddress;

        [XmlElement("lastLogin")]
        public string lastLogin;

        [XmlElement("lastAppLaunch")]
        public string lastAppLaunch;

        public void CreateNewUUID()
        {
            myAppGUID = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Has only a getter, so XmlSerializer skips it and the field above holds the value. The
        /// first read on a file without a UUID generates one, which lasts only if the object is
        /// saved afterwards.
        /// </summary>
        public string uuid
        {
            get
            {
                if (string.IsNullOrEmpty(myAppGUID))
                {
                    CreateNewUUID();
                }
                return myAppGUID;
            }
        }

        /// <summary>
        /// SetProduct and getSerialDataPoint find entries by serialNo, and the font helpers find
        /// them by serialToken.
        /// </summary>
        [XmlType("productInfo")]
        public class ProductInfo
        {
            public string serialNo;

            public string serialToken;

            public string activateDate;

            public string productName;

            public string productUpdateTime;

            public string salt;

            /// <summary>
            /// Starts empty rather than null, so a new product can be searched without a null
            /// check.
            /// </summary>
            public FontInfo[] fontInfos = new FontInfo[] { };
        }

        [XmlType("fontInfo")]
        public class FontInfo
        {
            public string fontFileName;

            public string fontName;

            public string fontUpdateTime;

            /// <summary>
            /// A file name inside Setting.cachePath. SetCatchZipFile deletes the old file when this
            /// value changes.
            /// </summary>
            public string catchZipFile;
        }



        /// <summary>
        /// Starts empty rather than null, so a fresh SettingType can be searched and resized
        /// straight away.
        /// </summary>
        public ProductInfo[] productInfos = new ProductInfo[] { };
    }
}
