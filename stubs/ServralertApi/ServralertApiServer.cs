// Stand-in for the alert web server that JalterexServer talks to. It serves get-networks.php,
// get-hosts.php and set-status.php as the client uses them, reads its users and networks from
// data.json, and keeps the posted host statuses in memory while it runs.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServralertApi
{
    public class ServralertApiServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JArray users;

        public ServralertApiServer(string prefix, string dataFile)
        {
            users = (JArray)JObject.Parse(File.ReadAllText(dataFile))["users"];
            listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// Usage: ServralertApi [prefix] [data file]. Runs until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
            new ServralertApiServer(prefix, dataFile).Start();
            Console.WriteLine("Listening on {0}", prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }

                HttpListenerRequest request = context.Request;
                NameValueCollection fields = request.QueryString;
                if (request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                        fields = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }

                string page = request.Url.AbsolutePath.TrimStart('/');
                int status;
                string body;
                try
                {
                    body = Answer(page, fields, out status);
                }
                catch (Exception ex)
                {
                    body = Error(3, ex.Message, out status);
                }
                Console.WriteLine("{0} nid={1}: {2} {3}", page, fields["nid"], status, status == 200 ? "" : body);

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                try
                {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                    // the client or the listener went away while the answer was written
                }
            }
        }

        private string Answer(string page, NameValueCollection fields, out int status)
        {
            if (page != "get-networks.php" && page != "get-hosts.php" && page != "set-status.php")
            {
                status = 404;
                return "Not found";
            }

            JObject user = users.Children<JObject>().FirstOrDefault(u => (string)u["email"] == fields["email"] && (string)u["pw"] == fields["pw"]);
            if (user == null)
                return Error(1, "Wrong email or password", out status);

            status = 200;
            if (page == "get-networks.php")
                return user["networks"].ToString();

            JObject network = user["networks"].Children<JObject>().FirstOrDefault(n => (string)n["nid"] == fields["nid"]);
            if (network == null)
                return Error(2, string.Format("Network {0} is not yours", fields["nid"]), out status);

            if (page == "get-hosts.php")
                return network.ToString();

            foreach (JObject posted in JArray.Parse(fields["data"]))
            {
                JObject host = network["hostList"].Children<JObject>().FirstOrDefault(h => (int)h["hid"] == (int)posted["hid"]);
                if (host != null)
                    host["status"] = posted["status"];
            }
            return "OK";
        }

        private static string Error(int code, string message, out int status)
        {
            status = 500;
            return new JObject(new JProperty("code", code), new JProperty("message", message)).ToString(Formatting.None);
        }
    }
}
