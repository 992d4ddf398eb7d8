/*
 * Displays an HTML string in a WebView inside a modal. The markup is loaded once, when the view is
 * created. A plain WebViewClient is set so that link navigation stays inside the WebView instead
 * of being handed to another app.
 */
using Android.Views;
using Android.Webkit;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;

namespace CALMENO.DroidApp.v2.Modals
{
    class HtmlContentModal : BaseModal
    {
        string htmlcontent;

        public HtmlContentModal(string title, string html) : base("HtmlModal", title, true, true, 120)
        {
            htmlcontent = html;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated against the base modal's container so that it takes its layout parameters
            // from it; passing false leaves the attaching to AddContentView.
            View contentLayout = Inflater.Inflate(Resource.Layout.modal_htmlcontent, Container, false);
            WebView webView = contentLayout.FindViewById<WebView>(Resource.Id.cc_modal_htmlcontent_webview);

            WebViewClient webViewClient = new WebViewClient();
            webView.SetWebViewClient(webViewClient);
            // The HTML is given as-is with no base URL, so a '#' or '%' in it is not read as part
            // of a data URL.
            webView.LoadDataWithBaseURL(null, htmlcontent, "text/html", "utf-8", null);

            AddContentView(contentLayout);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
        }
    }

}
