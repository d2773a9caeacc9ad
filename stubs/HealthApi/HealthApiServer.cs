// Stand-in for the servers that the game talks to and that can't be had here: the health API (sign-in,
// subscription, preferences, an event log), the ad server of the daily image and the camera-settings server.
// A console program on HttpListener bound to 127.0.0.1; the client reaches it through the WWW_REDIRECT setting.
// It is a sign-in and subscription service that answers unpaid: the accounts of accounts.json hold no app, and only
// a test's own call to Subscribe gives one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

/// <summary>
/// Fakes the health API, the daily-image ad server and the camera-settings endpoint over HTTP,
/// serving requests one at a time on a background thread under a lock on the instance, which
/// Subscribe also takes. The ad image and camera settings are chosen by path. Every other path
/// takes a JSON body and, except /api/login, needs a session that login created. Answers are JSON
/// objects whose "error" is empty on success: a known session on an unknown path gives 404, and any
/// exception gives 400 with its message. Accounts, preferences and events live only in memory, so
/// nothing survives the process.
/// </summary>
public class HealthApiServer : IDisposable
{
    /// <summary>
    /// Used for subscription and modification stamps; get_log parses event timestamps with the
    /// invariant culture instead.
    /// </summary>
    private const string timeFormat = "yyyy-MM-dd HH:mm:ss";
    private readonly HttpListener listener_ = new HttpListener();
    /// <summary>
    /// Read once at construction, so a missing accounts.json makes the constructor throw.
    /// </summary>
    private readonly JArray accounts_ = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
    /// <summary>
    /// Maps a login's id to the account object itself, not a copy, so apps added later by Subscribe
    /// show up in sessionInfo.
    /// </summary>
    private readonly Dictionary<string, JObject> sessions_ = new Dictionary<string, JObject>();
    /// <summary>
    /// Keyed by "email/app", holding the preferences string exactly as sent.
    /// </summary>
    private readonly Dictionary<string, string> prefs_ = new Dictionary<string, string>();
    private readonly Dictionary<string, JArray> events_ = new Dictionary<string, JArray>();
    /// <summary>The latest camera settings of each app.</summary>
    public readonly Dictionary<string, string> cameraSettings = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        // The port defaults to 5080; int.Parse throws on an argument that is not a number.
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        new HealthApiServer(port);
        Console.WriteLine("HealthApi on http://127.0.0.1:" + port);
        // The serving thread is a background thread, so without this sleep the process would end
        // at once.
        Thread.Sleep(Timeout.Infinite);
    }

    public HealthApiServer(int port)
    {
        listener_.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener_.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener_.Close();
    }

    /// <summary>Adds the app, with its features and a year's subscription, to the account's organization.</summary>
    public void Subscribe(string email, string app, object features)
    {
        // Same lock as serve, so a subscription never lands in the middle of a request.
        lock (this)
        {
            DateTime now = DateTime.Now;
            // First throws if no account has that email; subscribing the same app twice adds a
            // second entry, and api only ever finds the first.
            apps(accounts_.First(a => (string)a["email"] == email)).Add(new JObject
            {
                ["name"] = app,
                ["features"] = JToken.FromObject(features),
                ["sub_created"] = now.ToString(timeFormat),
                ["sub_expires"] = now.AddYears(1).ToString(timeFormat)
            });
        }
    }

    private void serve()
    {
        while (listener_.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener_.GetContext();
            }
            catch (HttpListenerException)
            {
                return;
            }
            lock (this)
            {
                handle(context);
            }
        }
    }

    private void handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        // Read before dispatch; a request without a body gives an empty string, which
        // JObject.Parse rejects, so only the two form and query paths work without one.
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        byte[] answer;
        try
        {
            if (path == "/mobile/ads/image.php")
            {
                answer = adImage(context.Request.QueryString["type"], context.Request.QueryString["org"]);
            }
            else if (path == "/app/persist_custom_camera.php")
            {
                var form = HttpUtility.ParseQueryString(body);
                // A form without an app field gives a null key, which the dictionary rejects, and
                // that ends in a 400.
                cameraSettings[form["app"]] = form["data"];
                answer = json(ok());
            }
            else
            {
                JObject result = api(path, JObject.Parse(body));
                context.Response.StatusCode = result == null ? 404 : 200;
                answer = json(result ?? error("Not found."));
            }
        }
        catch (Exception e)
        {
            context.Response.StatusCode = 400;
            answer = json(error(e.Message));
        }
        context.Response.OutputStream.Write(answer, 0, answer.Length);
        context.Response.Close();
    }

    /// <summary>The daily image of a subscriber ("sub") or of a known organization; else a page that is no image.</summary>
    private byte[] adImage(string type, string organization)
    {
        // "sub" always gets the image; "org" gets it only when some account's organization name
        // equals the org parameter, e.g. type=org&org=Calm Clinic.
        if (type == "sub" || accounts_.Any(a => type == "org" && (string)a["organization"]["name"] == organization))
        {
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ad.png"));
        }
        // Sent with the default status 200, so callers must judge by the content.
        return Encoding.UTF8.GetBytes("<html><body>No image for this organization.</body></html>");
    }

    private JObject api(string path, JObject request)
    {
        JObject account;
        if (path == "/api/login")
        {
            account = accounts_.Cast<JObject>().FirstOrDefault(a => (string)a["email"] == (string)request["email"] && (string)a["password"] == (string)request["password"]);
            if (account == null)
            {
                return error("Wrong email or password.");
            }
            // A new id on each login; earlier sessions of the same account stay valid.
            string id = Guid.NewGuid().ToString("N");
            sessions_[id] = account;
            return sessionInfo(id);
        }

        // A missing session_id becomes the empty string, because TryGetValue throws on a null key.
        string session = (string)request["session_id"] ?? string.Empty;
        if (!sessions_.TryGetValue(session, out account))
        {
            return error("Unknown or ended session.");
        }
        string app = (string)request["app"];
        string key = account["email"] + "/" + app;
        // An app the account has no subscription for gets a throwaway object, so the timestamp
        // writes below change nothing stored.
        JObject subscription = apps(account).Cast<JObject>().FirstOrDefault(a => (string)a["name"] == app) ?? new JObject();
        JObject answer = ok();
        switch (path)
        {
            case "/api/get_sessioninfo":
                return sessionInfo(session);
            case "/api/logout.php":
                sessions_.Remove(session);
                return answer;
            case "/api/get_preferences":
                // Before any set_preferences the answer carries an empty string.
                answer["prefs"] = prefs_.GetValueOrDefault(key, string.Empty);
                return answer;
            case "/api/set_preferences":
                prefs_[key] = (string)request["prefs"];
                subscription["pref_last_modified"] = DateTime.Now.ToString(timeFormat);
                return answer;
            case "/api/send_event":
                JToken data = request["data"];
                // A single event is wrapped first; Merge appends the array's items to the stored
                // log.
                events(key).Merge(data is JArray ? data : new JArray(data));
                subscription["log_last_event"] = DateTime.Now.ToString(timeFormat);
                return answer;
            case "/api/get_log":
                DateTime start = DateTime.Parse((string)request["start"], CultureInfo.InvariantCulture);
                // The end bound gets one minute and the range is half-open: an end of 23:59
                // becomes 00:00 of the next day, so 23:59:30 is kept and 00:00:00 of the next day
                // is not.
                DateTime end = DateTime.Parse((string)request["end"], CultureInfo.InvariantCulture).AddMinutes(1);
                answer["events"] = new JArray(events(key).Where(e => inRange((string)e["timestamp"], start, end)));
                return answer;
        }
        return null;
    }

    private static bool inRange(string timestamp, DateTime start, DateTime end)
    {
        // A missing or unparseable timestamp throws here and turns the whole get_log into a 400.
        DateTime time = DateTime.Parse(timestamp, CultureInfo.InvariantCulture);
        return time >= start && time < end;
    }

    private JArray events(string key)
    {
        // Created on first use, reads included, so an empty log answers an empty array.
        if (!events_.ContainsKey(key))
        {
            events_[key] = new JArray();
        }
        return events_[key];
    }

    private static JArray apps(JToken account)
    {
        return (JArray)account["organization"]["apps"];
    }

    private JObject sessionInfo(string session)
    {
        // The indexer throws for an unknown id; both callers pass only an id that is already in
        // sessions_.
        JObject account = sessions_[session];
        JObject answer = ok();
        answer["email"] = account["email"];
        answer["session_id"] = session;
        // The organization includes its apps, with the subscription dates, features and the pref
        // and log stamps written by api.
        answer["organization"] = account["organization"];
        return answer;
    }

    private static JObject ok()
    {
        // Success is told from failure only by an empty "error" string.
        return error(string.Empty);
    }

    private static JObject error(string message)
    {
        return new JObject { ["error"] = message };
    }

    private static byte[] json(JObject answer)
    {
        return Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
    }
}
