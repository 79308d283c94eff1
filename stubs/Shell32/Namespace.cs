// Stand-in for the Shell32 COM interop (Microsoft Shell Controls And Automation): MoviePoster/src/
// HttpParser.cs only imports the namespace and uses no type from it, so it holds one internal type so
// that the namespace exists.
namespace Shell32
{
    internal static class Marker { }
}
