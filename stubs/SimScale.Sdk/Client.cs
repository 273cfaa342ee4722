// Stand-in for the SimScale SDK's client types (Configuration, ApiException), written from the
// plug-in's callers; the API classes hold a plain in-memory stand-in for SimScale's service.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimScale.Sdk.Client
{
    /// <summary>
    /// Where the service is and which key the calls carry. BasePath is SIMSCALE_API_URL + "/v0";
    /// the first ApiKey entry is the header name and value ("X-API-KEY", key).
    /// </summary>
    public class Configuration
    {
        /// <summary>Service URL including the version segment, e.g. http://127.0.0.1:5000/v0.</summary>
        public string BasePath { get; set; }

        /// <summary>Header name to key; filled with a collection initializer.</summary>
        public IDictionary<string, string> ApiKey { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A failed call. ErrorCode is the HTTP status; Message is a heading line followed by the
    /// pretty-printed JSON error body with "code", "message" and "severity".
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>HTTP status of the failed call, e.g. 401, 404, 422.</summary>
        public int ErrorCode { get; }

        internal ApiException(int errorCode, string method, string code, string text)
            : base("Error calling " + method + ": " + Body(code, text))
        {
            ErrorCode = errorCode;
        }

        /// <summary>The JSON error body the service sends, indented one field per line.</summary>
        internal static string Body(string code, string text)
        {
            return new JObject { ["code"] = code, ["message"] = text, ["severity"] = "ERROR" }.ToString(Formatting.Indented);
        }
    }
}
