// Stands in for JimBobBennett.JimLib.Xamarin's ImageHelper (image download and cache). The plug-in
// only hands it to NowPlaying and fetches its artwork itself, so it holds nothing.
using JimBobBennett.JimLib.Xamarin.Network;

namespace JimBobBennett.JimLib.Xamarin.Images
{
    public class ImageHelper
    {
        public ImageHelper(RestConnection restConnection)
        {
        }
    }
}
