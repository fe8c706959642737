/*
 * Calls the activation endpoint to check a product's license, to activate a serial, or to move a
 * product to an update serial. Each method reads the tokens from the settings file and signs the
 * request with a SHA-256 hash over the app key, secret key, tokens, serial and a timestamp. It
 * sends the request through BaseUtil, then recomputes a hash over the response fields and lets
 * CheckHash throw on a mismatch before any response value is used. Error statuses reach callers as
 * BadResponseException thrown by the request helpers.
 */
using FontInstallerSetting;
using NordeRex.Model;
using System;
using System.Security.Cryptography;
using static NordeRex.BaseUtil;

namespace NordeRex
{
	class ActivationUtil : BaseUtil
	{
		/// <summary>
		/// Resolved once, when the class is first used, by appending activation to the base request
		/// URL.
		/// </summary>
		private static string REQUEST_URL = GetRequestURL("activation");
		public static bool ConfirmProductLisenceInfo(ProductInfo product_info)
		{
			
		// The settings file must exist here: Read returns null when it is missing, and the next
		// line would then throw.
		FontInstallerSetting.SettingAction s = new FontInstallerSetting.SettingAction();
		FontInstallerSetting.SettingType c = s.Read();
			string token = c.accessToken;
			string login_token = c.loginToken;
			// This request sends and hashes the serial token, not the serial number.
			string serial_no = product_info.SerialToken;
			// The K specifier appends the local UTC offset. The same string goes into both the
			// hash and the query, so the two must stay identical.
			string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
			string hash_text = APP_KEY + SECRET_KEY + token + login_token + serial_no + date;
			string hash = GetHash(hash_text);
			string query =
				$"app_key={Uri.EscapeDataString(APP_KEY)}" +
				$"&token={Uri.EscapeDataString(token)}" +
				$"&login_token={Uri.EscapeDataString(login_token)}" +
				$"&serial_token={Uri.EscapeDataString(serial_no)}" +
				$"&hash={Uri.EscapeDataString(hash)}" +
				$"&date={Uri.EscapeDataString(date)}";
			ApiParam param = new();
			param.request_url = REQUEST_URL;
			param.query = query;
			param.date = date;
			param.hash = hash;
			BaseInfo resData = new();
			RequestGetType(param, ref resData);
			// The field order must match the server's own concatenation. Reordering, adding or
			// removing a field makes every check fail.
			string res_data_hash_text = 
				resData.app_key + SECRET_KEY + resData.status + resData.activate_date + resData.install_count + resData.font_type +
				resData.buy_date + resData.buy_shop + resData.uuid + resData.product_update_date + resData.date;
			string res_data_hash = GetHash(res_data_hash_text);
			CheckHash(resData.hash, res_data_hash);
			product_info.ActivateDate = resData.activate_date;
			product_info.InstallCount = resData.install_count;
			product_info.OS = resData.os;
			product_info.FontType = resData.font_type;
			product_info.BuyDate = resData.buy_date;
			product_info.BuyShop = resData.buy_shop;
			product_info.ProductUpdateDate = resData.product_update_date;
			// The server sends the deletion flag as an integer, and only 1 counts as deleted.
			product_info.serialDelFlag = resData.serial_del_flag == 1;
			// Returns true only when the uuid recorded by the server equals this install's uuid.
			// The local uuid is created on demand if the settings hold none.
			if (c.uuid.Equals(resData.uuid)) return true;
			return false;
		}
		public static string RequestProductActivation(string serialNo, string fontType, string purchaseDate, string purchaseShop)
		{
			FontInstallerSetting.SettingAction s = new FontInstallerSetting.SettingAction();
			FontInstallerSetting.SettingType c = s.Read();
			string token = c.accessToken;
			string login_token = c.loginToken;
			string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
			// DateTime.Parse uses the current culture and throws on unparsable text. The time of
			// day is dropped, so the server receives local midnight of the purchase day, with its
			// offset.
			var dt = DateTime.Parse(purchaseDate);
			DateTime purchase_date = new(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Local);
			string purchase_date_local = purchase_date.ToString("yyyy-MM-dd HH:mm:ssK");
			string hash_text = APP_KEY + SECRET_KEY + token + login_token + serialNo + date;
			string hash = GetHash(hash_text);
			string query =
				$"app_key={Uri.EscapeDataString(APP_KEY)}" +
				$"&token={Uri.EscapeDataString(token)}" +
				$"&login_token={Uri.EscapeDataString(login_token)}" +
				$"&serial={Uri.EscapeDataString(serialNo)}" +
				$"&font_type={Uri.EscapeDataString(fontType)}" +
				$"&os={Uri.EscapeDataString("Windows")}" +
				$"&buy_date={Uri.EscapeDataString(purchase_date_local)}" +
				$"&buy_shop={Uri.EscapeDataString(purchaseShop)}" +
				$"&uuid={Uri.EscapeDataString(c.uuid)}" +
				$"&hash={Uri.EscapeDataString(hash)}" +
				$"&date={Uri.EscapeDataString(date)}";
			ApiParam param = new ApiParam();
			param.request_url = REQUEST_URL;
			param.query = query;
			param.date = date;
			param.hash = hash;
			BaseInfo resData = new BaseInfo();
			RequestPostType(param, ref resData);
			string res_data_hash_text =
				resData.app_key + SECRET_KEY + resData.status + resData.serial_token + resData.login_token +
				resData.activate_date + resData.install_count + resData.font_type + resData.date;
			string res_data_hash = GetHash(res_data_hash_text);
			CheckHash(resData.hash, res_data_hash);
			return resData.serial_token;
		}
		/// <summary>
		/// Sends the same parameters as activation, but adds update_serial and leaves the
		/// descriptive fields blank; the blank values are still sent as empty parameters. Only
		/// serialNo, not updateSerial, enters the request hash.
		/// </summary>
		public static string RequestProductUpdate(string serialNo, string updateSerial)
		{
			FontInstallerSetting.SettingAction s = new FontInstallerSetting.SettingAction();
			FontInstallerSetting.SettingType c = s.Read();
			string token = c.accessToken;
			string login_token = c.loginToken;
			string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
			string hash_text = APP_KEY + SECRET_KEY + token + login_token + serialNo + date;
			string hash =  GetHash(hash_text);
			string query =
				$"app_key={Uri.EscapeDataString(APP_KEY)}" +
				$"&token={Uri.EscapeDataString(token)}" +
				$"&login_token={Uri.EscapeDataString(login_token)}" +
				$"&serial={Uri.EscapeDataString(serialNo)}" +
				$"&update_serial={Uri.EscapeDataString(updateSerial)}" +
				$"&font_type={Uri.EscapeDataString(string.Empty)}" +
				$"&os={Uri.EscapeDataString(string.Empty)}" +
				$"&buy_date={Uri.EscapeDataString(string.Empty)}" +
				$"&buy_shop={Uri.EscapeDataString(string.Empty)}" +
				$"&uuid={Uri.EscapeDataString(string.Empty)}" +
				$"&hash={Uri.EscapeDataString(hash)}" +
				$"&date={Uri.EscapeDataString(date)}";
			ApiParam param = new();
			param.request_url = REQUEST_URL;
			param.query = query;
			param.date = date;
			param.hash = hash;
			BaseInfo resData = new();
			RequestPostType(param, ref resData);
			string res_data_hash_text =
				resData.app_key + SECRET_KEY + resData.status + resData.serial_token + resData.login_token +
				resData.activate_date + resData.install_count + resData.font_type + resData.date;
			string res_data_hash = GetHash(res_data_hash_text);
			CheckHash(resData.hash, res_data_hash);
			return resData.serial_token;
		}
	}
}
