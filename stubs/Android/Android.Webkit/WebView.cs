// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Net.Http;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    /// <summary>
    /// A web view without a screen: LoadUrl fetches the page on a worker thread (http: following redirects, each offered
    /// to the client's ShouldOverrideUrlLoading first), then calls the client's OnPageFinished on the main looper.
    /// </summary>
    public class WebView : ViewGroup
    {
        private readonly System.Collections.Generic.List<string> _history = new System.Collections.Generic.List<string>();
        private WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context)
        {
            Settings = new WebSettings();
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Settings = new WebSettings();
        }

        public WebSettings Settings { get; private set; }

        public string Url { get; private set; }

        public bool CanGoBack()
        {
            return _history.Count > 1;
        }

        public void GoBack()
        {
            _history.RemoveAt(_history.Count - 1);
            Load(_history[_history.Count - 1]);
        }

        public void SetInitialScale(int scaleInPercent)
        {
        }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        public void LoadUrl(string url)
        {
            _history.Add(url);
            Load(url);
        }

        private void Load(string url)
        {
            Url = url;
            var handler = new Handler(Looper.MainLooper);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (url.StartsWith("http"))
                {
                    string next;
                    using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                    {
                        HttpResponseMessage response;
                        // A page that can't be reached ends the load (Android shows its error page), as one that doesn't redirect.
                        try { response = http.GetAsync(url).Result; }
                        catch (AggregateException) { break; }
                        using (response)
                        {
                            if (response.Headers.Location == null)
                                break;
                            next = new System.Uri(new System.Uri(url), response.Headers.Location).ToString();
                        }
                    }
                    bool overridden = false;
                    var done = new ManualResetEvent(false);
                    handler.Post(() =>
                    {
                        overridden = _client.ShouldOverrideUrlLoading(this, new WebResourceRequest(next));
                        done.Set();
                    });
                    done.WaitOne();
                    if (overridden)
                        return;
                    Url = url = next;
                }
                handler.Post(() => _client.OnPageFinished(this, url));
            });
        }

        private sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public WebResourceRequest(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; private set; }
        }
    }
}
