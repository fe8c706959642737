// フォントライセンスWeb APIのスタンドイン。呼び出し側（NordeRex の *Util クラス）から書き起こしたもの。
// Stand-in for the font licence web API, written from its callers (the NordeRex *Util classes).
// Users, products and font files come from a JSON data file; registration, selection and active
// flags live in memory. Its licence part (activation) always refuses. Each font file is sent as
// an archive of its own; a folder named there is sent as one archive of all its files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace FontServer
{
    class Program
    {
        // BaseUtil.ApiResponseStatus と同じ値
        const string SUCCESS = "1", NO_ACTIVATED = "201", EXPIRATION = "202", INVALID_SERIAL = "203",
            INVALID_PARAM = "901", INVALID_HASH = "902", APP_KEY_ERROR = "904", SERVER_ERROR = "905",
            ERROR_LOGIN = "907", BAD_ACCESS_FONT = "918", NOT_ACTIVATE_SERIAL = "920", BAD_ACCESS_SERIAL = "921";

        // 登録・編集で送られるプロフィール項目（ハッシュに入る順）
        static readonly string[] PROFILE = { "company_name", "company_read", "section_name", "address",
            "user_name", "user_read", "tel", "post_number", "mail" };

        static JsonObject data;
        static string APP_KEY, SECRET_KEY;
        static Dictionary<string, string> param;
        static string now;

        static int Main(string[] args)
        {
            if (args.Length != 2 || !Uri.TryCreate(args[0], UriKind.Absolute, out Uri uri) || uri.Host != "127.0.0.1")
            {
                Console.Error.WriteLine("usage: FontServer.exe http://127.0.0.1:<port>/ <data.json>");
                return 2;
            }
            data = JsonNode.Parse(File.ReadAllText(args[1])).AsObject();
            APP_KEY = S(data, "app_key");
            SECRET_KEY = S(data, "secret_key");

            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                Handle(listener.GetContext());
            }
        }

        class ApiError : Exception
        {
            public readonly string Status;
            public ApiError(string status, string message) : base(message) { Status = status; }
        }

        /// <summary>
        /// GETはクエリ、POSTは本文（どちらも Uri.EscapeDataString 済み）を読み、JSONで答える
        /// </summary>
        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            JsonObject res;
            now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ssK");
            try
            {
                string raw = req.HttpMethod == "POST"
                    ? new StreamReader(req.InputStream, Encoding.ASCII).ReadToEnd()
                    : req.RawUrl.Substring(req.RawUrl.IndexOf('?') + 1);
                param = new Dictionary<string, string>();
                foreach (var pair in raw.Split('&'))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0) param[pair.Substring(0, i)] = Uri.UnescapeDataString(pair.Substring(i + 1));
                }
                // HEAD（BaseUtil.CheckOnline）はGETと同じ処理で本文なし
                res = Dispatch((req.HttpMethod == "HEAD" ? "GET" : req.HttpMethod) + " " + req.Url.AbsolutePath.Trim('/'));
            }
            catch (ApiError e)
            {
                res = Reply(e.Status);
                res["message"] = e.Message;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                res = Reply(SERVER_ERROR);
                res["message"] = "サーバーでエラーが発生しました。";
            }

            Console.WriteLine($"{req.HttpMethod} {req.Url.AbsolutePath} -> {(res == null ? "404" : S(res, "status"))}");
            using (var response = ctx.Response)
            {
                // 接続を使い回させない（テストごとに起動し直しても古い接続が残らない）
                response.KeepAlive = false;
                if (res == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] body = Encoding.UTF8.GetBytes(res.ToJsonString());
                response.ContentType = "application/json; charset=utf-8";
                if (req.HttpMethod != "HEAD")
                {
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        static JsonObject Dispatch(string request)
        {
            string date = P("date");
            switch (request)
            {
                case "GET license": // DocumentUtil.GetUseCondition, BaseUtil.CheckOnline
                    {
                        Verify(APP_KEY + SECRET_KEY + date);
                        var res = Reply(SUCCESS);
                        string document = Convert.ToBase64String(Encoding.UTF8.GetBytes(S(data, "terms")));
                        res["document"] = document;
                        return Sign(res, APP_KEY + SECRET_KEY + SUCCESS + document + now);
                    }
                case "POST login": // LoginUtil.RequestLogin(Async)
                    {
                        Verify(APP_KEY + SECRET_KEY + P("token") + P("mail") + P("pass_hash") + date);
                        var user = Users().FirstOrDefault(u => S(u, "mail") == P("mail") && S(u, "pass_hash") == P("pass_hash"))
                            ?? throw new ApiError(ERROR_LOGIN, "メールアドレスまたはパスワードが正しくありません。");
                        if (P("token") != "" && !Users().Any(u => S(u, "token") == P("token")))
                        {
                            throw new ApiError(ERROR_LOGIN, "ログイン情報が無効です。");
                        }
                        if (P("uuidupdate") == "1")
                        {
                            user["uuid"] = P("uuid");
                        }
                        var res = Reply(SUCCESS);
                        res["token"] = S(user, "token");
                        res["login_token"] = S(user, "login_token");
                        res["permission"] = S(user, "permission");
                        res["login_date"] = now;
                        res["uuid"] = S(user, "uuid");
                        return Sign(res, APP_KEY + SECRET_KEY + SUCCESS + S(user, "token") + S(user, "login_token") + S(user, "permission") + now + now);
                    }
                case "GET reissue": // LoginUtil.RequestRepassword
                    Verify(APP_KEY + SECRET_KEY + P("mail") + date);
                    if (!Users().Any(u => S(u, "mail") == P("mail")))
                    {
                        throw new ApiError(INVALID_PARAM, "登録されていないメールアドレスです。");
                    }
                    return Sign(Reply(SUCCESS), APP_KEY + SECRET_KEY + SUCCESS + now);
                case "GET user": // UserInfoUtil.GetUserInfo
                    {
                        Verify(APP_KEY + SECRET_KEY + P("token") + P("login_token") + date);
                        var user = LoginUser();
                        var profile = new JsonObject();
                        foreach (var k in PROFILE.Concat(new[] { "buy_date", "buy_shop" }))
                        {
                            profile[k] = S(user, k);
                        }
                        profile["del_flag"] = I(user, "del_flag");
                        var res = Reply(SUCCESS);
                        res["user"] = profile;
                        return Sign(res, APP_KEY + SECRET_KEY + string.Concat(PROFILE.Take(8).Select(k => S(user, k)))
                            + S(user, "buy_date") + S(user, "buy_shop") + S(user, "mail") + SUCCESS + now);
                    }
                case "POST user": // UserInfoUtil.RegistUserinfo
                    {
                        Verify(APP_KEY + SECRET_KEY + string.Concat(PROFILE.Select(P)) + P("password") + date);
                        if (Users().Any(u => S(u, "mail") == P("mail")))
                        {
                            throw new ApiError(INVALID_PARAM, "このメールアドレスは既に登録されています。");
                        }
                        var user = new JsonObject
                        {
                            ["pass_hash"] = P("password"),
                            ["token"] = Guid.NewGuid().ToString("N"),
                            ["login_token"] = Guid.NewGuid().ToString("N"),
                            ["uuid"] = "",
                            ["permission"] = "1",
                            ["del_flag"] = 0
                        };
                        foreach (var k in PROFILE)
                        {
                            user[k] = P(k);
                        }
                        data["users"].AsArray().Add(user);
                        var res = Reply(SUCCESS);
                        res["token"] = S(user, "token");
                        res["login_token"] = S(user, "login_token");
                        return Sign(res, APP_KEY + S(user, "token") + S(user, "login_token") + SECRET_KEY + SUCCESS + now);
                    }
                case "POST userupdate": // UserInfoUtil.UpdateUserinfo
                    {
                        Verify(APP_KEY + SECRET_KEY + string.Concat(PROFILE.Select(P)) + date);
                        var user = LoginUser();
                        if (Users().Any(u => u != user && S(u, "mail") == P("mail")))
                        {
                            throw new ApiError(INVALID_PARAM, "このメールアドレスは既に登録されています。");
                        }
                        foreach (var product in Products().Where(p => S(p, "owner") == S(user, "mail")))
                        {
                            product["owner"] = P("mail");
                        }
                        foreach (var k in PROFILE)
                        {
                            user[k] = P(k);
                        }
                        if (P("password") != "")
                        {
                            user["pass_hash"] = P("password");
                        }
                        return Sign(Reply(SUCCESS), APP_KEY + SECRET_KEY + SUCCESS + now);
                    }
                case "GET fonts": // FontUtil.GetProductLisence
                    {
                        Verify(APP_KEY + P("token") + SECRET_KEY + date);
                        var product = OwnProduct();
                        string fontUsed = Fonts(product).Count(f => S(f, "selected") == "1").ToString();
                        string hash = APP_KEY + SECRET_KEY + S(product, "product_name") + S(product, "fonts_limit") + fontUsed
                            + S(product, "expiration_date") + S(product, "font_type") + S(product, "salt") + S(product, "update_date");
                        var fonts = new JsonObject();
                        foreach (var f in Fonts(product))
                        {
                            var font = new JsonObject();
                            foreach (var k in new[] { "font_name", "font_file_name", "type_face", "font_type", "selected", "active", "salt", "update_date" })
                            {
                                font[k] = k == "font_file_name" ? FileNames(f) : S(f, k);
                            }
                            fonts[fonts.Count.ToString()] = font;
                            hash += S(font, "font_name") + S(font, "font_file_name") + S(font, "type_face") + S(font, "font_type") + S(font, "selected") + S(font, "update_date");
                        }
                        var res = Reply(SUCCESS);
                        res["product"] = new JsonObject
                        {
                            ["product_name"] = S(product, "product_name"),
                            ["fonts_limit"] = S(product, "fonts_limit"),
                            ["font_used"] = fontUsed,
                            ["expiration_date"] = S(product, "expiration_date"),
                            ["expiration_limit"] = S(product, "expiration_date"),
                            ["time_limit_over"] = TimeLimitOver(product),
                            ["server_time"] = now,
                            ["font_type"] = S(product, "font_type"),
                            ["salt"] = S(product, "salt"),
                            ["update_date"] = S(product, "update_date"),
                            ["serial_token"] = S(product, "serial_token"),
                            ["serial_del_flag"] = I(product, "serial_del_flag"),
                            ["product_del_flag"] = I(product, "product_del_flag"),
                            ["fonts"] = fonts
                        };
                        return Sign(res, hash);
                    }
                case "POST fonts": // FontUtil.SelectFont(ProductInfo)
                    {
                        Verify(APP_KEY + SECRET_KEY + P("token") + P("login_token") + P("serial_token") + P("serial_token") + date);
                        var product = OwnProduct();
                        var names = P("font_list") == "" ? new string[0] : P("font_list").Split(',').Distinct().ToArray();
                        foreach (var name in names)
                        {
                            Font(product, name);
                        }
                        if (S(product, "fonts_limit") != "-999" && names.Length > int.Parse(S(product, "fonts_limit")))
                        {
                            throw new ApiError(INVALID_PARAM, "選択できるフォント数を超えています。");
                        }
                        foreach (var f in Fonts(product))
                        {
                            f["selected"] = names.Contains(S(f, "font_name")) ? "1" : "0";
                        }
                        return Sign(Reply(SUCCESS), APP_KEY + SECRET_KEY + SUCCESS + now);
                    }
                case "POST fontcollection": // FontUtil.SelectFont(fontName, serialToken, delFlg)
                    {
                        Verify(APP_KEY + SECRET_KEY + P("token") + P("login_token") + P("serial_token") + P("serial_token") + date);
                        var font = Font(OwnProduct(), P("font_list"));
                        font["active"] = P("del_flg") == "1" ? "0" : "1";
                        return Sign(Reply(SUCCESS), APP_KEY + SECRET_KEY + SUCCESS + now);
                    }
                case "GET fontfile": // FontResourceUtil.DownloadFont（id はフォント名）
                    {
                        Verify(APP_KEY + SECRET_KEY + date);
                        var product = OwnProduct();
                        if (TimeLimitOver(product) == "1")
                        {
                            throw new ApiError(EXPIRATION, "製品の有効期限が切れています。");
                        }
                        var font = Font(product, P("id"));
                        var files = font["files"].AsArray().Select(x => x.ToString()).ToArray();
                        string names = FileNames(font);
                        string datas = string.Join("|", files.Select(path => Encrypt(path, S(font, "salt"))));
                        var res = Reply(SUCCESS);
                        res["font_file_name"] = names;
                        res["font_file_data"] = datas;
                        return Sign(res, APP_KEY + SECRET_KEY + SUCCESS + names + datas + now);
                    }
                case "GET activation": // ActivationUtil.ConfirmProductLisenceInfo: 常に拒否
                    Verify(APP_KEY + SECRET_KEY + P("token") + P("login_token") + P("serial_token") + date);
                    throw new ApiError(NO_ACTIVATED, "ライセンス認証を確認できません。このサーバーはライセンス認証を受け付けていません。");
                case "POST activation": // ActivationUtil.RequestProductActivation / RequestProductUpdate: 常に拒否
                    Verify(APP_KEY + SECRET_KEY + P("token") + P("login_token") + P("serial") + date);
                    throw new ApiError(NOT_ACTIVATE_SERIAL, "このシリアル番号はライセンス認証できません。このサーバーはライセンス認証を受け付けていません。");
                default:
                    return null;
            }
        }

        static string P(string key) => param.TryGetValue(key, out string value) ? value : "";

        static string S(JsonNode node, string key) => node[key]?.ToString() ?? "";

        static int I(JsonNode node, string key) => int.TryParse(S(node, key), out int value) ? value : 0;

        static JsonArray Users() => data["users"].AsArray();

        static JsonArray Products() => data["products"].AsArray();

        static JsonArray Fonts(JsonNode product) => product["fonts"].AsArray();

        static string FileNames(JsonNode font) => string.Join("|", font["files"].AsArray().Select(x => Path.GetFileName(x.ToString())));

        /// <summary>
        /// 有効期限（日付）が今日より前なら "1"
        /// </summary>
        static string TimeLimitOver(JsonNode product) =>
            DateTime.Parse(S(product, "expiration_date"), CultureInfo.InvariantCulture).Date < DateTime.Today ? "1" : "0";

        static JsonObject Reply(string status) => new JsonObject { ["app_key"] = APP_KEY, ["status"] = status, ["date"] = now };

        static JsonObject Sign(JsonObject res, string hashText)
        {
            res["hash"] = Hash(hashText);
            return res;
        }

        /// <summary>
        /// BaseUtil.GetHash と同じ（ASCII の SHA-256、小文字16進）
        /// </summary>
        static string Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        static void Verify(string hashText)
        {
            if (P("app_key") != APP_KEY)
            {
                throw new ApiError(APP_KEY_ERROR, "アプリケーションキーが正しくありません。");
            }
            if (P("hash") != Hash(hashText))
            {
                throw new ApiError(INVALID_HASH, "リクエストのハッシュ値が正しくありません。");
            }
        }

        static JsonNode LoginUser() =>
            Users().FirstOrDefault(u => S(u, "token") == P("token") && S(u, "login_token") == P("login_token"))
            ?? throw new ApiError(ERROR_LOGIN, "ログイン情報が無効です。再度ログインしてください。");

        /// <summary>
        /// ログインユーザーが持つ serial_token の製品
        /// </summary>
        static JsonNode OwnProduct()
        {
            var user = LoginUser();
            var product = Products().FirstOrDefault(p => S(p, "serial_token") == P("serial_token"))
                ?? throw new ApiError(INVALID_SERIAL, "シリアル情報が見つかりません。");
            if (S(product, "owner") != S(user, "mail"))
            {
                throw new ApiError(BAD_ACCESS_SERIAL, "このシリアルの製品にはアクセスできません。");
            }
            return product;
        }

        static JsonNode Font(JsonNode product, string name) =>
            Fonts(product).FirstOrDefault(f => S(f, "font_name") == name)
            ?? throw new ApiError(BAD_ACCESS_FONT, "指定されたフォントはこの製品にありません。");

        /// <summary>
        /// FontsDecrypt の逆: ファイル1つを zip にし、16バイト単位まで0で埋め（パディングなし）、
        /// Rfc2898DeriveBytes(パスワード, 16進の塩, 1回) の先頭32バイトを鍵、次の16バイトをIVとして
        /// AES(CBC)で暗号化、Base64 にしたものをさらに Base64 にする
        /// </summary>
        static string Encrypt(string path, string salt)
        {
            byte[] zip;
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    // フォルダは中のファイル（サブフォルダも）をまとめて1つのアーカイブにする
                    foreach (string file in Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : new[] { path })
                    {
                        archive.CreateEntryFromFile(file, file == path ? Path.GetFileName(path) : file.Substring(path.Length).TrimStart('/'));
                    }
                }
                zip = stream.ToArray();
            }
            Array.Resize(ref zip, (zip.Length + 15) / 16 * 16);

            byte[] saltBytes = Enumerable.Range(0, salt.Length / 2).Select(i => Convert.ToByte(salt.Substring(i * 2, 2), 16)).ToArray();
            using (var kdf = new Rfc2898DeriveBytes(S(data, "font_password"), saltBytes, 1))
            using (var rijndael = new RijndaelManaged { Padding = PaddingMode.None })
            {
                rijndael.Key = kdf.GetBytes(rijndael.KeySize / 8);
                rijndael.IV = kdf.GetBytes(rijndael.BlockSize / 8);
                byte[] encrypted = rijndael.CreateEncryptor().TransformFinalBlock(zip, 0, zip.Length);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(encrypted)));
            }
        }
    }
}
