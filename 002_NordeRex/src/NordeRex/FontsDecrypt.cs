/*
 * Turns a Base64 font payload from the server into font files waiting in
 * Setting.pendingUpdatePath. DecryptFontData writes the payload to a randomly named .zip.enc file
 * in the cache folder. DecryptFontDataFromFile reads it back and decrypts it with Rijndael, using
 * a key and IV derived by PBKDF2 from Setting.PASSWORD and a hex salt. UnzipFile then extracts the
 * zip into a temporary font folder and moves its top-level files into the pending folder.
 * DecryptFontData reports any failure as an empty string rather than an exception.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.IO.Compression;

namespace NordeRex
{
    class FontsDecrypt
    {
        /// <summary>
        /// encstrのフォントファイルを復号してフォルダ内に格納する
        /// </summary>
        /// <param name="base64FontData"></param>
        /// <param name="salt"></param>
        /// <param name="fontName"></param>
        public static string DecryptFontData(string base64FontData, string salt, string fontName)
        {
            string tempFileName = GetTempFileName();

            // The paths are joined with a literal backslash, and both the .enc and .zip files
            // share the same random base name.
            string encryptPath = $@"{Setting.cachePath}\{tempFileName}.zip.enc";
            string output = $@"{Setting.tempPath}\{tempFileName}.zip";

            try
            {
                // Base64データをファイルに保存
                var bytes = System.Text.Encoding.UTF8.GetBytes(base64FontData);
                // The Base64 text is stored as UTF-8 bytes, so the .enc file holds text rather
                // than cipher bytes; DecryptFontDataFromFile reads it back as a string.
                System.IO.File.WriteAllBytes(encryptPath, bytes);

                // 復号して保存
                output = DecryptFontDataFromFile(encryptPath, output, salt);

                UnzipFile(output);

                System.IO.File.Delete(output);

                // Only the zip's file name is returned, for example "3f9a0c12de.zip", even though
                // the zip itself was just deleted; the caller passes that name to SetCatchZipFile.
                return Path.GetFileName(output);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns outputpath on success, or an empty string if decryption or writing fails. An
        /// error while reading the input file is not caught here and propagates.
        /// </summary>
        public static string DecryptFontDataFromFile(string fileName, string outputpath, string salt)
        {
            var password = Setting.PASSWORD;

            // ファイルの読み込み
            string encStr = "";
            using (System.IO.StreamReader reader = new StreamReader(fileName))
            {
                encStr = reader.ReadToEnd();
            }

            try
            {
                var bytes = Decrypt(encStr, password, salt);
                System.IO.File.WriteAllBytes(outputpath, bytes);
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return outputpath;
        }


        private static string GetTempFileName()
        {
            string fileName = "";

            do
            {
                // Takes ten hex characters from a new GUID. The loop retries only while a .zip of
                // that name already exists in the temp folder.
                fileName = Guid.NewGuid().ToString("N").Substring(0, 10);
            }
            while (File.Exists($@"{Setting.tempPath}\{fileName}.zip"));

            return fileName;
        }

        private static byte[] Decrypt(string text, string password, string salt)
        {
            // RijndaelManagedオブジェクトを作成
            using RijndaelManaged rijndael = new RijndaelManaged();
            // With no padding, the decrypted bytes come back unchanged, so the Base64-decoded
            // input must be a whole number of 16-byte blocks or FlushFinalBlock throws.
            rijndael.Padding = PaddingMode.None;

            byte[] key;
            byte[] iv;

            //パスワードから共有キーと初期化ベクタを作成
            GenerateKeyFromPassword(
                password,
                salt,
                rijndael.KeySize,
                out key,
                rijndael.BlockSize,
                out iv);
            // RijndaelManaged defaults to a 256-bit key and 128-bit block, so 32 key bytes and 16
            // IV bytes were derived above.
            rijndael.IV = iv;
            //共有キーと初期化ベクタを設定
            rijndael.Key = key;

            //データを復号する
            var decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);
            byte[] result;
            // Text that is not valid Base64 throws FormatException here, which
            // DecryptFontDataFromFile turns into an empty result.
            byte[] sourceBytes = Convert.FromBase64String(text);

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
                {
                    //復号されたデータを書き込む
                    cryptStream.Write(sourceBytes, 0, sourceBytes.Length);
                    cryptStream.FlushFinalBlock();
                    // The buffer is read after FlushFinalBlock so that the last decrypted block is
                    // included.
                    result = memoryStream.ToArray();
                }
            }

            return result;
        }
        /// <summary>
        /// パスワードから共有キーと初期化ベクタを生成する
        /// </summary>
        /// <param name="password">基になるパスワード</param>
        /// <param name="salt">キー生成に使用する塩</param>
        /// <param name="keySize">共有キーのサイズ（ビット）</param>
        /// <param name="key">作成された共有キー</param>
        /// <param name="blockSize">初期化ベクタのサイズ（ビット）</param>
        /// <param name="iv">作成された初期化ベクタ</param>
        /// ＜参考＞http://sourceforge.jp/magazine/07/05/10/1349213/2
        protected static void GenerateKeyFromPassword(
            string password, string salt, int keySize,
            out byte[] key, int blockSize, out byte[] iv)
        {
            // KeySizeは、ビット単位なので8で割る
            // BlockSizeは、ビット単位なので8で割る

            //byte[]にString型のsaltを入れる
            byte[] byteSalt = new byte[salt.Length / 2];
            int count = 0;
            // The salt is hex, two characters per byte, so "0a1b" becomes {0x0A, 0x1B}. An odd
            // length makes the last Substring throw, and a non-hex pair throws FormatException.
            for (int i = 0; i < salt.Length; i += 2)
            {
                string byteStr = salt.Substring(i, 2);
                byteSalt[count] = System.Convert.ToByte(byteStr, 16);
                count++;
            }

            // Rfc2898DeriveBytes rejects salts shorter than 8 bytes, that is fewer than 16 hex
            // characters. The key is the first keySize/8 bytes of the derived stream and the IV
            // the next blockSize/8 bytes, so the encrypting side must take them in that order.
            Rfc2898DeriveBytes pbdkdf2Bytes = new Rfc2898DeriveBytes(password, byteSalt);
            pbdkdf2Bytes.IterationCount = 1;                          //反復回数は1回
            key = pbdkdf2Bytes.GetBytes(keySize / 8);           //共有キー
            iv = pbdkdf2Bytes.GetBytes(blockSize / 8);          //初期化ベクタ
        }
        public static void UnzipFile(string zipPath)
        {
            // The fixed "font" subfolder is cleared first because ExtractToDirectory without
            // overwrite throws if a file it extracts already exists.
            string extractPath = Setting.tempPath + "\\font";
            // 前回の解凍で残ったファイル（サブフォルダ内）を消してから解凍する
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }

            // .zipファイルを解凍
            ZipFile.ExtractToDirectory(zipPath, extractPath);

            // Only top-level files are moved; files in subfolders stay in the extract folder until
            // the next unzip clears it.
            var fileNames = Directory.GetFiles(extractPath, "*", SearchOption.TopDirectoryOnly);
            foreach (var file in fileNames)
            {
                // Moving with overwrite replaces any file of the same name already waiting in the
                // pending-update folder.
                string destinationFile = Path.Combine(Setting.pendingUpdatePath, Path.GetFileName(file));

                // ファイルを移動
                File.Move(file, destinationFile, true);
            }
        }
    }


}
