// Stand-in for the Unity engine (UnityEngine.Networking, UnityEngine.Scripting, UnityEngine.VFX):
// what a finished web request holds, the Preserve attribute and a visual effect's play rate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UploadHandler
    {
        public byte[] data { get; internal set; }
    }

    /// <summary>A request already sent: its url, body, status, error and answer.</summary>
    public class UnityWebRequest
    {
        public UnityWebRequest(string url, byte[] body, long responseCode, string error, string text, Dictionary<string, string> headers)
        {
            this.url = url;
            uploadHandler = new UploadHandler { data = body };
            this.responseCode = responseCode;
            this.error = error;
            downloadHandler = new DownloadHandler { text = text };
            ResponseHeaders = headers;
        }

        private Dictionary<string, string> ResponseHeaders { get; }

        public string url { get; }
        public long responseCode { get; }
        public string error { get; }
        public DownloadHandler downloadHandler { get; }
        public UploadHandler uploadHandler { get; }

        public string GetResponseHeader(string name) => ResponseHeaders.TryGetValue(name, out string value) ? value : null;
    }
}

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public float playRate = 1f;
    }
}
