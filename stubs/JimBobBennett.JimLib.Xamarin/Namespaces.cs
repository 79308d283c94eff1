// Stands in for the JimBobBennett.JimLib.Xamarin namespaces the plug-in imports but takes no type
// from (the root, Win, Win.Network and Net45.Images). A namespace exists only with a type in it.
namespace JimBobBennett.JimLib.Xamarin { internal static class NamespaceMarker { } }
namespace JimBobBennett.JimLib.Xamarin.Win { internal static class NamespaceMarker { } }
namespace JimBobBennett.JimLib.Xamarin.Win.Network { internal static class NamespaceMarker { } }
namespace JimBobBennett.JimLib.Xamarin.Net45.Images { internal static class NamespaceMarker { } }
