// Stand-in for the Facebook SDK (a sign-in service): FB.IsLoggedIn is false unless a test logs in, and FB.API
// answers through its callback on a later frame, with an error when not logged in.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public enum HttpMethod { POST }

    public delegate void FacebookDelegate<T>(T result);

    public interface IGraphResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public static class FB
    {
        public static bool IsLoggedIn { get; set; }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            GraphResult result = IsLoggedIn ? new GraphResult { RawResult = "{\"success\":true}" } : new GraphResult { Error = "Not logged in" };
            EngineLoop.Later(() => callback(result));
        }

        class GraphResult : IGraphResult
        {
            public string Error { get; set; }
            public string RawResult { get; set; }
        }
    }
}
