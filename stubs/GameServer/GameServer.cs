// Stand-in for the game's servers, which can't be had here: it serves the game list, the game's
// files, the server lists, the caller's address, the roles, the SDK API, the machine reports and
// the account page, from the folder www/ (or the one given). It is not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace VelleLio.Stubs
{
    public class GameServer
    {
        private class Account
        {
            public String uid;
            public String uname;
            public String pwd;
            public String token;
            public String idCard = "";
        }

        private readonly String _folder;
        private readonly String _secretKey;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<String, Account> _accounts = new Dictionary<String, Account>();
        private readonly Dictionary<String, String> _siteAccounts = new Dictionary<String, String>();
        private readonly List<String> _received = new List<String>();
        private int _nextUid = 10001;

        public GameServer(String folder, String secretKey)
        {
            _folder = Path.GetFullPath(folder);
            _secretKey = secretKey;
        }

        /// <summary>
        /// What the machine-report address and yylog received, oldest first.
        /// </summary>
        public List<String> Received
        {
            get { lock (_received) { return new List<String>(_received); } }
        }

        public static void Main(String[] args)
        {
            String port = args.Length > 0 ? args[0] : "80";
            String folder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www");
            String key = Environment.GetEnvironmentVariable("SDK_SECRET_KEY") ?? "YOUR_SDK_SECRET_KEY";
            new GameServer(folder, key).Start("http://+:" + port + "/");
            Console.WriteLine("Serving " + folder + " on port " + port + "; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the prefix, such as http://127.0.0.1:8080/, and answers one request at a time.
        /// </summary>
        public void Start(String prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    try { Handle(context); }
                    catch (Exception e) { Reply(context, 500, e.Message, "text/plain"); }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            String path = request.Url.AbsolutePath;
            String server = request.Url.GetLeftPart(UriPartial.Authority);
            String body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (path == "/ip")
            {
                Reply(context, 200, request.RemoteEndPoint.Address.ToString(), "text/plain");
            }
            else if (path == "/roles")
            {
                String rolePath = Path.Combine(_folder, "roles", Path.GetFileName(request.QueryString["uid"] ?? "") + ".json");
                Reply(context, 200, File.Exists(rolePath) ? File.ReadAllText(rolePath) : "[]", "application/json");
            }
            else if (path == "/extapi")
            {
                Record("mac " + request.Url.Query.TrimStart('?'));
                Reply(context, 200, "ok", "text/plain");
            }
            else if (path.StartsWith("/v1/") && request.HttpMethod == "POST")
            {
                Reply(context, 200, JsonSerializer.Serialize(new Object[] { Sdk(path.Substring(4), body) }), "application/json");
            }
            else if (path == "/client" && request.HttpMethod == "POST")
            {
                Reply(context, 200, AccountPage(ParseForm(body)), "text/html; charset=utf-8");
            }
            else
            {
                ServeFile(context, path, server);
            }
        }

        /// <summary>
        /// A file of the folder. In .json text {server} becomes this server's address; X.txt, where
        /// X.json exists, is the Base64 of that text; a name without extension may be an .html page.
        /// </summary>
        private void ServeFile(HttpListenerContext context, String path, String server)
        {
            String local = Path.GetFullPath(Path.Combine(_folder, Uri.UnescapeDataString(path).TrimStart('/')));
            String json = Path.ChangeExtension(local, ".json");
            if (!local.StartsWith(_folder))
            {
                Reply(context, 404, "not found", "text/plain");
            }
            else if (local.EndsWith(".json") && File.Exists(local))
            {
                Reply(context, 200, File.ReadAllText(local).Replace("{server}", server), "application/json");
            }
            else if (local.EndsWith(".txt") && File.Exists(json))
            {
                String text = File.ReadAllText(json).Replace("{server}", server);
                Reply(context, 200, Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), "text/plain");
            }
            else if (File.Exists(local) || File.Exists(local + ".html"))
            {
                String file = File.Exists(local) ? local : local + ".html";
                byte[] data = File.ReadAllBytes(file);
                context.Response.ContentType = file.EndsWith(".html") ? "text/html; charset=utf-8" : "application/octet-stream";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
            else
            {
                Reply(context, 404, "not found", "text/plain");
            }
        }

        /// <summary>
        /// One SDK request: the body up to "&sign=" followed by the secret key must hash to the sign.
        /// </summary>
        private Object Sdk(String name, String body)
        {
            int index = body.LastIndexOf("&sign=");
            if (index < 0 || Md5(body.Substring(0, index) + _secretKey) != body.Substring(index + 6))
            {
                return Fail("签名错误");
            }
            Dictionary<String, String> form = ParseForm(body.Substring(0, index));
            Account account;
            lock (_accounts)
            {
                switch (name)
                {
                    case "reg":
                        if (Get(form, "uname").Length < 1 || Get(form, "pwd").Length < 1 || _accounts.ContainsKey(form["uname"]))
                        {
                            return Fail("账号已存在或为空");
                        }
                        account = NewAccount(form["uname"], form["pwd"]);
                        account.idCard = Get(form, "id_card");
                        return Ok(SessionData(account));
                    case "login":
                        if (!_accounts.TryGetValue(Get(form, "uname"), out account) || account.pwd != Get(form, "pwd"))
                        {
                            return Fail("账号或密码错误");
                        }
                        account.token = Guid.NewGuid().ToString("N");
                        return Ok(SessionData(account));
                    case "bind_name":
                        account = FindByUid(Get(form, "userid"));
                        if (account == null || Get(form, "id_card").Length != 18)
                        {
                            return Fail("账号不存在或身份证号码错误");
                        }
                        account.idCard = form["id_card"];
                        return Ok(new Dictionary<String, String> { { "fcm", "1" } });
                    case "login_verify":
                        String site = Get(form, "site_id");
                        if (!_siteAccounts.ContainsKey(site))
                        {
                            _siteAccounts[site] = NewAccount("site" + site + "_" + _nextUid, Guid.NewGuid().ToString("N").Substring(0, 8)).uname;
                        }
                        account = _accounts[_siteAccounts[site]];
                        return Ok(new Dictionary<String, String> { { "username", account.uname }, { "password", account.pwd } });
                    case "yylog":
                        Record("yylog " + body.Substring(0, index));
                        return Ok(new Dictionary<String, String>());
                    case "phone_code":
                        return Ok(new Dictionary<String, String> { { "sessionid", Guid.NewGuid().ToString("N") } });
                    case "quick_reg":
                        account = NewAccount("u" + _nextUid, Guid.NewGuid().ToString("N").Substring(0, 8));
                        Dictionary<String, String> data = SessionData(account);
                        data["username"] = account.uname;
                        data["password"] = account.pwd;
                        return Ok(data);
                }
            }
            return Fail("未知请求 " + name);
        }

        /// <summary>
        /// The account page's form: logs the account in, or registers a name that is new, then hands
        /// the session to the launcher through window.external.LoginSuccess.
        /// </summary>
        private String AccountPage(Dictionary<String, String> form)
        {
            Account account;
            lock (_accounts)
            {
                if (!_accounts.TryGetValue(Get(form, "account"), out account))
                {
                    if (Get(form, "account").Length < 1 || Get(form, "password").Length < 1)
                    {
                        return "<html><body>请输入账号和密码 <a href=\"/client\">返回</a></body></html>";
                    }
                    account = NewAccount(form["account"], form["password"]);
                }
                else if (account.pwd != Get(form, "password"))
                {
                    return "<html><body>密码错误 <a href=\"/client\">返回</a></body></html>";
                }
            }
            Dictionary<String, String> session = SessionData(account);
            String json = JsonSerializer.Serialize(new Dictionary<String, String> {
                { "uid", account.uid }, { "token", account.token }, { "username", account.uname },
                { "is_adult", session["is_adult"] }, { "fcm", session["fcm"] }, { "age", session["age"] } });
            return "<html><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" /></head><body>登录成功<script>"
                + "window.external.LoginSuccess(" + JsonSerializer.Serialize(json) + ");</script></body></html>";
        }

        private Account NewAccount(String uname, String pwd)
        {
            Account account = new Account { uid = (_nextUid++).ToString(), uname = uname, pwd = pwd, token = Guid.NewGuid().ToString("N") };
            _accounts[uname] = account;
            return account;
        }

        private Account FindByUid(String uid)
        {
            foreach (Account account in _accounts.Values)
            {
                if (account.uid == uid)
                {
                    return account;
                }
            }
            return null;
        }

        /// <summary>
        /// The session fields that the launcher reads. Age and adulthood come from the birth date in
        /// the ID number; an account without one is not adult.
        /// </summary>
        private static Dictionary<String, String> SessionData(Account account)
        {
            int age = 0;
            DateTime birth;
            if (account.idCard.Length == 18 && DateTime.TryParseExact(account.idCard.Substring(6, 8), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out birth))
            {
                age = DateTime.Today.Year - birth.Year - (DateTime.Today.DayOfYear < birth.DayOfYear ? 1 : 0);
            }
            return new Dictionary<String, String> {
                { "uid", account.uid }, { "uname", account.uname }, { "token", account.token },
                { "openid", Md5(account.uid) }, { "sessionid", Guid.NewGuid().ToString("N") },
                { "is_adult", age >= 18 ? "1" : "0" }, { "age", age.ToString() }, { "fcm", account.idCard.Length > 0 ? "1" : "0" },
                { "nowtime", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }, { "reg_time", "0" }, { "bindPhone", "0" } };
        }

        private static Object Ok(Object data)
        {
            return new Dictionary<String, Object> { { "status", "0" }, { "msg", "ok" }, { "data", data } };
        }

        private static Object Fail(String msg)
        {
            return new Dictionary<String, Object> { { "status", "1" }, { "msg", msg }, { "data", new Dictionary<String, String>() } };
        }

        private void Record(String line)
        {
            Console.WriteLine(line);
            lock (_received)
            {
                _received.Add(line);
            }
        }

        private static String Get(Dictionary<String, String> form, String key)
        {
            String value;
            return form.TryGetValue(key, out value) ? value : "";
        }

        private static Dictionary<String, String> ParseForm(String body)
        {
            Dictionary<String, String> form = new Dictionary<String, String>();
            foreach (String piece in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int index = piece.IndexOf('=');
                if (index > 0)
                {
                    form[WebUtility.UrlDecode(piece.Substring(0, index))] = WebUtility.UrlDecode(piece.Substring(index + 1));
                }
            }
            return form;
        }

        private static String Md5(String text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        private static void Reply(HttpListenerContext context, int status, String text, String contentType)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
