/*
 * Carries an API error reply decoded from an HTTP response body. ServralertApiResponse holds the
 * server's numeric code and message, and ServralertApiException wraps it together with the web
 * exception that caused it.
 */
using System;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using JavaScriptConvert = Newtonsoft.Json.JsonConvert;


namespace EvnoRix
{
    public class ServralertApiException:Exception
    {
        private ServralertApiResponse _response;
        public ServralertApiResponse Response
        {
            get { return _response; }
            set { _response = value; }
        }

        /// <summary>
        /// The decoded Message becomes the exception's own message.
        /// </summary>
        public ServralertApiException(ServralertApiResponse Response, Exception innerException):base(Response.Message,innerException)
        {
            this.Response = Response;
        }

        public ServralertApiException(HttpWebResponse HttpResponse):base("serveralert api exception")
        {
            Response = ServralertApiResponse.FromHttpResponse(HttpResponse);

        }
    }

    public class ServralertApiResponse
    {
        private int code;

        public int Code
        {
            get { return code; }
            set { code = value; }
        }
        private string message;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Reads the whole response body and maps its JSON fields onto Code and Message through
        /// their public setters.
        /// </summary>
        public static ServralertApiResponse FromHttpResponse(HttpWebResponse HttpResponse)
        {

            StreamReader sr = new StreamReader(HttpResponse.GetResponseStream());
            string responseString = sr.ReadToEnd();

            return (ServralertApiResponse)JavaScriptConvert.DeserializeObject(responseString, typeof(ServralertApiResponse));

        }
    }


}
