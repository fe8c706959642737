/*
 * Keeps the application's settings in one XML file under NordeRex.Setting.BasePath and edits that
 * file. SettingType is the serialized shape: credentials, an install UUID created on demand, and
 * product records that each hold font records. SettingAction creates the file when it is absent,
 * and reads and rewrites it whole. Its static helpers find or replace product entries by serial
 * number, or font entries by serial token and font name. SetLocalFontUpdateTime and
 * SetCatchZipFile change only the object they are given and need a later save, while SetProduct
 * reads and saves the file itself.
 */
using FontInstallerSetting;
using NordeRex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FontInstallerSetting
{
	/// <summary>
	/// The root element is named FontInstaller. XmlSerializer writes the public fields, each under
	/// its XmlElement name or its own field name. The get-only uuid property is not written; its
	/// value travels in myAppGUID.
	/// </summary>
	[XmlRoot("FontInstaller")]
	public  class SettingType
	{
		[XmlElement("uuid")]
		public string myAppGUID;

		/// <summary>
		/// APIを利用するために
		/// 必要な情報（アプリを識別する情報）
		/// </summary>
		[XmlElement("appKey")]
		public string appKey;

		/// <summary>
		/// APIを利用するために
		/// 必要な情報（アプリを識別するための暗号化キー）
		/// </summary>
		[XmlElement("secretKey")]
		public string secretKey;

		/// <summary>
		/// APIを利用するために
		/// 必要な情報（アプリのアクセストークン）
		/// </summary>
		[XmlElement("accessToken")]
		public string accessToken;

		/// <summary>
		/// APIを利用するために
		/// 必要な情報（アプリにログインしたユーザー情報）
		/// </summary>
		[XmlElement("loginToken")]
		public string loginToken;

		/// <summary>
		/// With no XmlElement attribute, this array is written as a productInfos element wrapping
		/// one productInfo item per entry. The item name comes from the XmlType attribute on
		/// ProductInfo.
		/// </summary>
		public ProductInfo[] productInfos = new ProductInfo[0];

		/// <summary>
		/// 最終更新時間
		/// </summary>
		[XmlElement("updateTime")]
		public TimeSpan updateTime;

		[XmlElement("lastLoginMailAddress")]
		public string lastLoginMailAddress;
		[XmlElement("lastLogin")]
		public string lastLogin;
		/// <summary>
		/// アプリ最終起動時間
		/// </summary>
		[XmlElement("lastAppLaunch")]
		public string lastAppLaunch;
		//NISUUIDを新規に作成する
		public void CreateNewUUID()
		{
			this.myAppGUID = Guid.NewGuid().ToString();
		}
		/// <summary>
		/// When myAppGUID is null or empty, the getter creates and stores a GUID, so the first read
		/// fixes the value for this object. The new value is only persisted if this same object is
		/// later passed to save.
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
		/// 製品アクティベート情報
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
			public FontInfo[] fontInfos = new FontInfo[0];
		}
		[XmlType("fontInfo")]
		public class FontInfo
		{
			public string fontFileName;
			public string fontName;
			public string fontUpdateTime;

			public string catchZipFile;
		}
	}
	public class SettingAction
	{
		/// <summary>
		/// 設定ファイル
		/// </summary>
		private string FileName = "config.xml";
		/// <summary>
		/// 設定ファイル内容が空の場合、初期設定を行う
		/// </summary>
		public void create()
		{
			// Defaults are written only when the file does not exist. An existing file, even an
			// empty or malformed one, is left untouched.
			if (!File.Exists($"{NordeRex.Setting.BasePath}\\{FileName}"))
			{
				SettingType n = new();

				n.CreateNewUUID();
				n.appKey = "YOUR_APP_KEY";
				n.secretKey = "YOUR_SECRET_KEY";
				n.accessToken = "";
				n.loginToken = "";
				n.productInfos = null;
				n.lastLoginMailAddress = string.Empty;
				n.lastLogin = string.Empty;
				// The launch time is stored as local-clock text in the yyyy/MM/dd HH:mm:ss format.
				n.lastAppLaunch = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

				save(n);
			}
		}
		/// <summary>
		/// Returns null when the file is missing; a malformed file makes Deserialize throw, and the
		/// stream is closed all the same.
		/// </summary>
		public SettingType Read()
		{
			string settingPath = $"{NordeRex.Setting.BasePath}\\{FileName}";
			if (!File.Exists(settingPath))
			{
				return null;
			}

			using var stream = new FileStream(settingPath, FileMode.Open);
			var serializer = new XmlSerializer(typeof(SettingType));
			SettingType config = (SettingType)serializer.Deserialize(stream);

			stream.Close();

			return config;
		}

		/// <summary>
		/// 設定を保存する
		/// </summary>
		public void save(SettingType config)
		{
			// FileMode.Create truncates any existing file, so each call replaces the whole
			// settings document with config.
			StreamWriter writer = new(new FileStream($"{NordeRex.Setting.BasePath}\\{FileName}", FileMode.Create), Encoding.UTF8);
			XmlSerializer serializer = new(typeof(SettingType));
			serializer.Serialize(writer, config);
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// 設定ファイルを削除する
		/// </summary>
		public bool delete()
		{
			string settingPath = $"{NordeRex.Setting.BasePath}\\{FileName}";
			if (File.Exists(settingPath))
			{
				FileInfo fileInfo = new(settingPath);
				// Deleting a read-only file fails, so the flag is cleared first. Assigning Normal
				// also drops any other attributes the file had.
				if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					fileInfo.Attributes = FileAttributes.Normal;
				}
				fileInfo.Delete();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Replaces the product whose serialNo matches, or appends it. A replacement keeps the
		/// stored fontInfos and discards those on the argument; an appended product starts with
		/// none. Example: with stored serials A and B, passing B reuses index 1 and keeps B's
		/// fonts, while passing C grows the array to three and puts C at index 2. Nothing is
		/// written when the file is missing.
		/// </summary>
		public static void SetProduct(SettingType.ProductInfo productInfo)
		{
			SettingAction s = new SettingAction();
			var config = s.Read();

			if (config != null)
			{
				// getSerialDataPoint reads the file again on its own. The index therefore refers
				// to this config's array only while the file is unchanged between the two reads.
				int index = getSerialDataPoint(productInfo.serialNo);
				if (index != -1)
				{
					productInfo.fontInfos = config.productInfos[index].fontInfos;

					config.productInfos[index] = productInfo;
				}
				else
				{
					Array.Resize(ref config.productInfos, config.productInfos.Length + 1);
					productInfo.fontInfos = new SettingType.FontInfo[0];
					config.productInfos[config.productInfos.Length - 1] = productInfo;
				}
				s.save(config);
			}
		}
		/// <summary>
		/// Returns the position of the first product whose serialNo is exactly equal (ordinal,
		/// case-sensitive). It returns -1 when nothing matches or the file is missing.
		/// </summary>
		public static int getSerialDataPoint(string serialNo)
		{
			SettingAction s = new();
			SettingType c = s.Read();

			if (c != null)
			{
				for (int i = 0; i < c.productInfos.Length; i++)
				{
					if (c.productInfos[i].serialNo == serialNo)
					{
						return i;
					}
				}
			}

			return -1;
		}
		/// <summary>
		/// ローカルフォント更新時間を取得する
		/// </summary>
		public static string GetLocalFontUpdateTime(SettingType config, string serial_token, string font_name)
		{
			// The first product with this serial token wins. A missing product gives null, and so
			// does a missing font within a found product.
			var fonts = config.productInfos.Where(r => r.serialToken == serial_token).Select(r => r.fontInfos).FirstOrDefault();
			if (fonts == null) return null;
			var fontInfo = fonts.Where(r => r.fontName == font_name).Select(r => r.fontUpdateTime).FirstOrDefault();
			return fontInfo;
		}
		/// <summary>
		/// ローカルフォント更新時間を設定する
		/// </summary>
		public static void SetLocalFontUpdateTime(SettingType config, ProductInfo p, ProductInfo.FontInfo f)
		{
			// Each null-conditional step turns a null config, a missing product list, an unmatched
			// product or an unmatched font into a silent no-op.
			var product = config?.productInfos?.Where(r => r.serialToken == p.SerialToken).FirstOrDefault();
			var font = product?.fontInfos?.Where(r => r.fontName == f.FontName);
			var fontinfo = font?.FirstOrDefault();
			if (fontinfo != null)
			{
				fontinfo.fontUpdateTime = f.UpdateDate;
			}
		}
		public static void SetCatchZipFile(SettingType config, string serialToken, string fontName, string zipFileName)
		{
			var product = config?.productInfos?.Where(r => r.serialToken == serialToken).FirstOrDefault();
			var font = product?.fontInfos?.Where(r => r.fontName == fontName);
			var fontinfo = font?.FirstOrDefault();
			if (fontinfo != null)
			{
				// The previously recorded zip is deleted from the cache folder before the name is
				// replaced. This way each font entry points at no more than one cached file.
				if (!string.IsNullOrEmpty(fontinfo.catchZipFile))
				{
					File.Delete(Path.Combine(NordeRex.Setting.cachePath, fontinfo.catchZipFile));
				}
				fontinfo.catchZipFile = zipFileName;
			}
		}
	}

	public static class Extensions
	{
		/// <summary>配列要素を追加</summary>
		public static T[] Append<T>(this T[] array, T item)
		{
			if (array == null) return new T[] { item };
			var destinationArray = new T[array.Length + 1];
			array.CopyTo(destinationArray, 0);
			destinationArray[array.Length] = item;
			return destinationArray;
		}
	}
}
