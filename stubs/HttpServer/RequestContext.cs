// Stand-in for the HttpServer web server library's request context (namespace HttpServer), written from
// the members MoviePoster/src/processModule*.cs use: Request, Response and HttpContext.
using System;
using System.IO;
using System.Net;
using HttpServer.Headers;

namespace HttpServer {
    public class RequestContext {
        public Request Request { get; }
        public Response Response { get; } = new Response();
        public HttpContext HttpContext { get; }

        internal RequestContext(Stream stream, string method, string host, string target) {
            Request = new Request { Method = method, Uri = new Uri("http://" + host + target) };
            HttpContext = new HttpContext { Request = Request, Stream = stream };
        }
    }

    public class Request {
        public string Method { get; internal set; }
        /// <summary>http://host + the request target as sent (path and query).</summary>
        public Uri Uri { get; internal set; }
        /// <summary>The request body (a MemoryStream, empty when none was sent).</summary>
        public Stream Body { get; } = new MemoryStream();
    }

    public class HttpContext {
        public Request Request { get; internal set; }
        /// <summary>The client connection.</summary>
        public Stream Stream { get; internal set; }
    }

    public class Response {
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
        public string Reason { get; set; }
        public ConnectionHeader Connection { get; } = new ConnectionHeader();
        public ContentTypeHeader ContentType { get; set; }
        public HeaderCollection Headers { get; } = new HeaderCollection();
        /// <summary>What is written here is sent to the client once the modules are done.</summary>
        public Stream Body { get; internal set; } = new MemoryStream();

        public void Add(StringHeader header) { Headers.Add(header); }
    }
}
