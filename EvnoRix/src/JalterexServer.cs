/*
 * Client for the monitoring server's HTTP API: it fetches the user's networks, fetches one
 * network's hosts, and posts changed host statuses. Each request sends the email and password
 * values and, except for the network list, the network ID as URL-encoded fields through one shared
 * WebClient. JSON replies are parsed with Json.NET. An HTTP 500 reply becomes a
 * ServralertApiException carrying the server's decoded error body, and other web failures are
 * rethrown. getHostsAsync and GetNetworkListAsync run the blocking calls on a BackgroundWorker and
 * report the result through events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using JavaScriptConvert = Newtonsoft.Json.JsonConvert;
using System.Web;
using System.ComponentModel;
namespace EvnoRix 
{
    public class JalterexServer
    {
        public delegate void GetNetworkListComplete(object sender, RunWorkerCompletedEventArgs e, JalterexNetwork[] NetworkList);
        public delegate void GetHostsComplete(object sender, RunWorkerCompletedEventArgs e, JalterexNetwork Network);
        public event GetNetworkListComplete GetNetworkListCompleteEvent;
        public event GetHostsComplete GetHostsCompleteEvent;

        private const string DEF_EMAIL_KEY = "email";
        private const string DEF_PASS_KEY = "pw";
        private const string DEF_NID_KEY = "nid";
        private const string DEF_SERVER_ADDR = "";

        private const string GETNET_PAGE = "get-networks.php";
        private const string SYNC_PAGE = "get-hosts.php";
        private const string CHANGE_PAGE = "set-status.php";

        /// <summary>
        /// The ServerUrl setter keeps this ending in a slash, so page names can be appended
        /// directly.
        /// </summary>
        private string _serverUrl;

        private WebClient wc = new WebClient();

        private string _username;
        private string _passwordSHA1;
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        /// <summary>
        /// Stored and sent exactly as given; nothing in this class hashes it.
        /// </summary>
        public string PasswordSHA1
        {
            get { return _passwordSHA1; }
            set { _passwordSHA1 = value; }
        }
        private int _networkID;
        public int NetworkID
        {
            get { return _networkID; }
            set { _networkID = value; }
        }

        public string ServerUrl 
        {
            get { return _serverUrl;}
            set 
            { 
                _serverUrl=value;
                // For example "x/app" becomes "x/app/", while a value already ending in a slash is
                // kept as it is.
                if (!_serverUrl.EndsWith("/"))
                {
                    _serverUrl += "/";
                }
            }
        }

        public JalterexServer()
        {

        }


        public JalterexServer(string ServerUrl) 
        {
            this.ServerUrl = ServerUrl;
        }

        public JalterexServer(string newUser, string newPass, string newAddr)
        {
            ServerUrl = newAddr;
            setCredentials(newUser, newPass);
            NetworkID = 0;
        }

        /// <summary>
        /// Both values are kept only if neither is empty; otherwise the earlier credentials stay. A
        /// null passes this check.
        /// </summary>
        public void setCredentials(string newUser, string newPass)
        {
            if (newUser != "" && newPass != "")
            {
                Username=newUser;
                PasswordSHA1=newPass;
            }
        }

        /// <summary>
        /// Zero or negative IDs are ignored and the earlier ID stays; zero is the value the request
        /// methods reject as unset.
        /// </summary>
        public void setNetwork(int newNid)
        {
            if (newNid > 0)
            {
                NetworkID = newNid;
            }
        }

        /// <summary>
        /// Posts the given hosts as a JSON array in the data field of a form body. It returns true
        /// on success and never false, because every failure leaves by an exception.
        /// </summary>
        public bool statusChange(List<JalterexHost> hosts)
        {
            bool retVal;


            // Zero means unset, either from the three-argument constructor or because no ID was
            // ever assigned.
            if (NetworkID == 0)
            {
                throw new InvalidOperationException("Cannot change host status without setting a NetworkID");
            }

            QueryStringCollection queryStrings=new QueryStringCollection();

            queryStrings.Add(DEF_EMAIL_KEY, Username);
            queryStrings.Add(DEF_PASS_KEY, PasswordSHA1);
            queryStrings.Add(DEF_NID_KEY, NetworkID.ToString());
            queryStrings.Add("data", JavaScriptConvert.SerializeObject(hosts));

            try
            {
                wc.Headers["user-agent"] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)";
                // The form content type lets the server read the body fields the same way it reads
                // a query string.
                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                wc.UploadString(ServerUrl + CHANGE_PAGE, queryStrings.ToQueryString());
                retVal = true;
            }
            catch (System.Net.WebException ex)
            {
                // Only a protocol error carries a response. For a 500, the body holds the API's
                // code and message, which FromHttpResponse decodes.
                if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode== HttpStatusCode.InternalServerError)
                {
                    
                    throw new ServralertApiException(ServralertApiResponse.FromHttpResponse((HttpWebResponse)ex.Response),ex);

                }
                else
                    throw ex;
            }
        
            return retVal;
        }

        /// <summary>
        /// Returns at once; the result arrives through GetHostsCompleteEvent when the worker
        /// completes, and that event is raised even when the request failed.
        /// </summary>
        public void getHostsAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();
            
            worker.DoWork += new DoWorkEventHandler(getHosts_Worker_DoWork);
            worker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(getHosts_Worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        private void getHosts_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = getHosts();
        }

        private void getHosts_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Result is read only when Error is null, because
                // RunWorkerCompletedEventArgs.Result throws when the work failed.
                GetHostsCompleteEvent(this, e, (JalterexNetwork)e.Result);
            }
            else
            {
                // On failure the network argument is null, and the handler finds the error in e.
                GetHostsCompleteEvent(this, e, null);
            }
        }
        

        /// <summary>
        /// Blocking GET of one network's hosts; the JSON is mapped onto JalterexNetwork, so host
        /// statuses come from the server's reply.
        /// </summary>
        public JalterexNetwork getHosts()
        {
            if (NetworkID == 0)
            {
                throw new InvalidOperationException("Cannot get hosts without specifing a NetworkID");
            }

            string hostsResponseString;
            JalterexNetwork retVal = new JalterexNetwork();
            try
            {
                QueryStringCollection queryStrings = new QueryStringCollection();
                queryStrings.Add(DEF_EMAIL_KEY, Username);
                queryStrings.Add(DEF_PASS_KEY, PasswordSHA1);
                queryStrings.Add(DEF_NID_KEY, NetworkID.ToString());

                UriBuilder ub = new UriBuilder(ServerUrl + SYNC_PAGE);

                ub.Query = queryStrings.ToQueryString();


                hostsResponseString = wc.DownloadString(ub.ToString());
                retVal = (JalterexNetwork)JavaScriptConvert.DeserializeObject(hostsResponseString, typeof(JalterexNetwork));
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new ServralertApiException(ServralertApiResponse.FromHttpResponse((HttpWebResponse)ex.Response), ex);
                }
                else
                    throw ex;
            }
            return retVal;
        }

        

        /// <summary>
        /// Blocking GET of every network for the credentials; it needs no NetworkID, so it can run
        /// before a network is chosen.
        /// </summary>
        public JalterexNetwork[] getNetworkList()
        {

            string networkListResponseString=null;
            JalterexNetwork[] netList;
            try
            {
                QueryStringCollection queryStrings = new QueryStringCollection();
                queryStrings.Add(DEF_EMAIL_KEY, Username);
                queryStrings.Add(DEF_PASS_KEY, PasswordSHA1);

                UriBuilder ub = new UriBuilder(ServerUrl + GETNET_PAGE);
                ub.Query = queryStrings.ToQueryString();


                networkListResponseString = wc.DownloadString(ub.ToString());
                netList = (JalterexNetwork[])JavaScriptConvert.DeserializeObject(networkListResponseString, typeof(JalterexNetwork[]));
            }
            catch (System.Net.WebException ex)
            {
                // The same mapping as the other calls: a 500 becomes ServralertApiException, and
                // any other status or failure is rethrown.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;

                    if (httpResponse.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        throw new ServralertApiException(ServralertApiResponse.FromHttpResponse(httpResponse), ex);
                    }

                    throw ex;

                }
                else
                    throw ex;
            }
            
            return netList;
        }

        public void GetNetworkListAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(GetNetworkList_Worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetNetworkList_Worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        private void GetNetworkList_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = getNetworkList();
        }

        private void GetNetworkList_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                GetNetworkListCompleteEvent(this,e,(JalterexNetwork[])e.Result);
            }
            else
            {
                GetNetworkListCompleteEvent(this,e,null);
            }
        }
    }

    /// <summary>
    /// A NameValueCollection that renders its pairs as a query string or form body.
    /// </summary>
    internal class QueryStringCollection : System.Collections.Specialized.NameValueCollection
    {
        public QueryStringCollection()
        {
        }

        public string ToQueryString()
        {
            List<string> retList = new List<string>();
            for (int i = 0; i < Count; i++)
            {
                // Values are URL-encoded but keys are written as they are: email "a b" and nid "7"
                // give "email=a+b&nid=7". A key added twice yields one pair whose value is its
                // values joined by commas.
                retList.Add(string.Format("{0}={1}", Keys[i], HttpUtility.UrlEncode(this[i])));
            }
            return string.Join("&", retList);
        }
    }
}
