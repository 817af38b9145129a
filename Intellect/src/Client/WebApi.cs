/*
 * Static helpers for credentialed HTTP calls through WebRequest. Each builds a request from a URL
 * string with NetworkCredential, a timeout and the given method, and reports failure by returning
 * false, null or default instead of throwing. PutServerRequest reports only whether the call
 * succeeded, GetServerData returns the body text, and its generic overload deserializes that text
 * as JSON. GetServerResponse hands the still-open response to the caller.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http;

namespace Intellect.Client
{
    public class WebApi
    {
        /// <summary>
        /// In milliseconds, so 10000 gives a ten-second WebRequest.Timeout.
        /// </summary>
        private static int RESPONSE_WAITE_TIME = 10000;

        public static bool PutServerRequest(string msgToSend, string login, string password, string method = "GET")
        {
            if (msgToSend != null)
            {
                // Create picks the request class from the URL scheme, and the cast that sets
                // Accept assumes an http or https URL.
                WebRequest req = WebRequest.Create(msgToSend);
                req.Credentials = new NetworkCredential(login, password);
                req.Method = method;
                req.Timeout = RESPONSE_WAITE_TIME;
                ((HttpWebRequest)req).Accept = "application/json";
                WebResponse resp = null;
                try
                {
                    resp = req.GetResponse();
                }
                catch (Exception e)
                {
                    // Only this method logs failures, writing the stack trace with the local time
                    // appended.
                    Logger.WriteEntry(e.StackTrace + DateTime.Now.ToString(), LoggerMsgLevel.Release);
                    resp?.Close();
                    return false;
                }
                
                var R = new StreamReader(resp.GetResponseStream());
                // The body is read and thrown away to drain the stream before closing. The result
                // depends only on GetResponse succeeding, and HttpWebRequest throws WebException
                // for error statuses, so those statuses return false.
                R.ReadToEnd();
                R.Close();
                resp.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the whole response body as text, or null for a null URL or for any request
        /// failure, including HTTP error statuses.
        /// </summary>
        public static string GetServerData(string msgToSend, string login, string password, string method = "GET")
        {
            if (msgToSend == null)
            {
                return null;
            }

            WebRequest req = WebRequest.Create(msgToSend);
            req.Credentials = new NetworkCredential(login, password);
            ((HttpWebRequest)req).Accept = "application/json";
            req.Timeout = RESPONSE_WAITE_TIME;
            req.Method = method;

            WebResponse resp = null;
            try
            {
                resp = req.GetResponse();
            }
            catch (Exception)
            {
                resp?.Close();
                return null;
            }
            var R = new StreamReader(resp.GetResponseStream());
            var data = R.ReadToEnd();
            R.Close();
            resp.Close();
            return data;
        }

        /// <summary>
        /// Gives default(T), which is null for reference types, when the request fails or the JSON
        /// does not fit T, so callers cannot tell these cases apart.
        /// </summary>
        public static T  GetServerData<T>(string msgToSend, string login, string password)
        {
            try
            {
                string data = GetServerData(msgToSend, login, password, "GET"); ;
                if (data != null)
                {
                    return JsonConvert.DeserializeObject<T>(data);
                }
            }
            catch (Exception)
            { }
            return default(T);
        }

        /// <summary>
        /// Does the same JSON parsing without a request: malformed input yields default(T) instead
        /// of an exception.
        /// </summary>
        public static T JsonDeserialize<T>(string msg)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(msg);
            }
            catch (Exception)
            { }
            return default(T);
        }

        /// <summary>
        /// The caller owns the returned response and must close it. With useTimeout false,
        /// WebRequest's default timeout applies, and unlike the other methods no Accept header is
        /// set.
        /// </summary>
        public static WebResponse GetServerResponse(string msgToSend, string login, string password, bool useTimeout = true, string method="GET")
        {
            if (msgToSend == null)
            {
                return null;
            }

            WebRequest req = WebRequest.Create(msgToSend);
            if (useTimeout)
            {
                req.Timeout = RESPONSE_WAITE_TIME;
            }
            req.Method = method;
            req.Credentials = new NetworkCredential(login, password);
            WebResponse resp = null;
            try
            {
                resp = req.GetResponse();
            }
            catch (Exception)
            {
                resp?.Close();
            }
            if (resp == null)
            {
                return null;
            }
            return resp;
        }
    }
}
