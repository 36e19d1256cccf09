// Stand-in for the usage-unit service that SR_UsageReader calls over HTTP (billing; can't be had
// here). It listens on 127.0.0.1 and answers the five calls with the JSON the client reads. A key
// has no units (unpaid) unless a test's own call gives it some, and only such a key has key
// information; it keeps what was debited and logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UsageService : IDisposable
{
    private readonly HttpListener mListener = new HttpListener();
    private readonly Dictionary<string, int> mGiven = new Dictionary<string, int>();
    private readonly Dictionary<string, int> mConsumed = new Dictionary<string, int>();

    /// <summary>What LogUsageInfo received, in order: UnitKey, LogString, NoOfUnits, OpName, Timestamp.</summary>
    public List<JObject> Log { get; } = new List<JObject>();

    /// <summary>The address the client's SR_USAGE_URL setting takes.</summary>
    public string BaseUrl { get; }

    public UsageService(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseUrl = "http://127.0.0.1:" + port + "/api/";
        mListener.Prefixes.Add(BaseUrl);
        mListener.Start();
        Task.Run(Serve);
    }

    /// <summary>A test's own call: pays for units on a key.</summary>
    public void GiveUnits(string unitKey, int units)
    {
        lock (this)
            mGiven[unitKey] = Get(mGiven, unitKey) + units;
    }

    public int Consumed(string unitKey)
    {
        lock (this)
            return Get(mConsumed, unitKey);
    }

    private static int Get(Dictionary<string, int> units, string key) => units.TryGetValue(key, out int n) ? n : 0;

    private async Task Serve()
    {
        while (mListener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await mListener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            object answer;
            lock (this)
                answer = Answer(context.Request.Url.AbsolutePath.Substring(5).Split('/'), body);
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }

    /// <summary>path is the part after /api/: the call's name, then the unit key for the GET calls.</summary>
    private object Answer(string[] path, string body)
    {
        string key = path.Length > 1 ? Uri.UnescapeDataString(path[1]) : null;
        JObject request = body.Length > 0 ? JObject.Parse(body) : new JObject();
        switch (path[0])
        {
            case "GetUnitAvailable":
                return new { UnitAvailable = Get(mGiven, key) - Get(mConsumed, key) };
            case "IncrementUnitConsumed":
                key = (string)request["UnitKey"];
                mConsumed[key] = Get(mConsumed, key) + (int)request["UnitConsumed"];
                return new { };
            case "LogUsageInfo":
                request["Timestamp"] = DateTime.Now;
                Log.Add(request);
                return new { };
            case "DisplayUsageHistory":
                return Log.Where(l => (string)l["UnitKey"] == key).ToList();
            case "GetUnitKeyInformation":
                // Only a key given units is known here; another is not found.
                return !mGiven.ContainsKey(key) ? null : new { UserName = key, LicenseType = Get(mGiven, key) > 0 ? "Paid" : "Unpaid", UnitAvailable = Get(mGiven, key) - Get(mConsumed, key), UnitConsumed = Get(mConsumed, key) };
        }
        return null;
    }

    public void Dispose() => mListener.Close();

    /// <summary>Runs the service on the given port (default 7071) until Enter is pressed.</summary>
    public static void Main(string[] args)
    {
        using (var service = new UsageService(args.Length > 0 ? int.Parse(args[0]) : 7071))
        {
            Console.WriteLine("Usage service on " + service.BaseUrl + "; set SR_USAGE_URL to it. Enter stops it.");
            Console.ReadLine();
        }
    }
}
