// Stand-in for the Awesomium embedded browser (Awesomium.Windows.Controls / Awesomium.Core), a renderer
// that is not rebuilt here: the control hands its work on to WPF's own WebBrowser, which it holds as
// its content. Source navigates, LoadHTML shows the given HTML, ExecuteJavascript runs the script in
// the page shown (a script that fails, or with no page yet, does nothing) and Reload refreshes it.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.awesomium.com/winfx", "Awesomium.Windows.Controls")]

namespace Awesomium.Core
{
    // Only imported by MoviePoster/src; holds one internal type so that the namespace exists.
    internal static class Marker { }
}

namespace Awesomium.Windows.Controls
{
    public class WebControl : ContentControl
    {
        private readonly WebBrowser browser = new WebBrowser();
        private Uri source;

        public WebControl()
        {
            Content = browser;
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                browser.Navigate(value);
            }
        }

        public void LoadHTML(string html)
        {
            browser.NavigateToString(html);
        }

        public void ExecuteJavascript(string script)
        {
            try
            {
                browser.InvokeScript("eval", script);
            }
            catch (Exception)
            {
            }
        }

        public void Reload(bool ignoreCache)
        {
            try
            {
                browser.Refresh(ignoreCache);
            }
            catch (Exception)
            {
            }
        }
    }
}
