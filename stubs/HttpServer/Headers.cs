// Stand-in for the HttpServer web server library's header types (namespace HttpServer.Headers), written
// from their use in MoviePoster/src/processModule*.cs.
using System.Collections.Generic;
using System.Text;

namespace HttpServer.Headers {
    public enum ConnectionType { Close, KeepAlive }

    public class ConnectionHeader {
        public ConnectionType Type { get; set; }
    }

    public class ContentTypeHeader {
        public string Value { get; }
        public ContentTypeHeader(string value) { Value = value; }
    }

    public class StringHeader {
        public string Name { get; }
        public string Value { get; }
        public StringHeader(string name, string value) { Name = name; Value = value; }
    }

    /// <summary>Extra response headers; ToString gives them as sent ("Name: value" lines).</summary>
    public class HeaderCollection : List<StringHeader> {
        public override string ToString() {
            var text = new StringBuilder();
            foreach (StringHeader header in this) text.Append(header.Name).Append(": ").Append(header.Value).Append("\r\n");
            return text.ToString();
        }
    }
}
