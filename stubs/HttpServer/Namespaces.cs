// Stand-in for namespaces of the HttpServer web server library that MoviePoster/src only imports
// (using directives, no type used); each holds one internal type so that the namespace exists.
namespace HttpServer.Authentication { internal static class Marker { } }
namespace HttpServer.Bodies { internal static class Marker { } }
namespace HttpServer.Helpers { internal static class Marker { } }
namespace HttpServer.HttpModules { internal static class Marker { } }
namespace HttpServer.Messages { internal static class Marker { } }
