// Stand-in for the HttpServer web server library's FileModule, FileResources, IModule and MultiPartDecoder,
// written from MoviePoster/src/HttpParser.cs: static files served from folders mapped to URL prefixes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using HttpServer.Headers;
using HttpServer.Resources;

namespace HttpServer.Modules {
    public interface IModule {
        ProcessingResult Process(RequestContext context);
    }

    /// <summary>Serves the first existing file among its resources, in the order added.</summary>
    public class FileModule : IModule {
        public List<FileResources> Resources { get; } = new List<FileResources>();

        public ProcessingResult Process(RequestContext context) {
            if (context.Request.Method != "GET" && context.Request.Method != "HEAD") return ProcessingResult.Continue;
            string path = Uri.UnescapeDataString(context.Request.Uri.AbsolutePath);
            foreach (FileResources resource in Resources) {
                string file = resource.Find(path);
                if (file == null) continue;
                context.Response.Body.Dispose();
                context.Response.Body = File.OpenRead(file);
                context.Response.ContentType = new ContentTypeHeader(MimeMapping.GetMimeMapping(file));
                return ProcessingResult.SendResponse;
            }
            return ProcessingResult.Continue;
        }
    }
}

namespace HttpServer.Resources {
    /// <summary>Maps a URL prefix ("/", "/temp", ...) to a folder.</summary>
    public class FileResources {
        readonly string prefix, folder;

        public FileResources(string uriPath, string absolutePath) {
            prefix = uriPath.TrimEnd('/') + "/";
            folder = absolutePath;
        }

        /// <summary>The file a URL path names inside this folder, or null if there is none.</summary>
        internal string Find(string path) {
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, path.Substring(prefix.Length)));
            return file.StartsWith(root, StringComparison.OrdinalIgnoreCase) && File.Exists(file) ? file : null;
        }
    }
}

namespace HttpServer.BodyDecoders {
    /// <summary>Accepted by Server.Add; see there.</summary>
    public class MultiPartDecoder { }
}
