// Stand-in for the Awesomium embedded browser (Awesomium.Windows.Controls / Awesomium.Core), a renderer
// that is not rebuilt here: a plain WPF control holding what the program hands it, so the screens open.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.awesomium.com/winfx", "Awesomium.Windows.Controls")]

namespace Awesomium.Core
{
    // Only imported by 008_MoviePoster/src; holds one internal type so that the namespace exists.
    internal static class Marker { }
}

namespace Awesomium.Windows.Controls
{
    public class WebControl : Control
    {
        public Uri Source { get; set; }
        public void LoadHTML(string html) { }

        public void ExecuteJavascript(string script) { }

        public void Reload(bool ignoreCache) { }
    }
}
