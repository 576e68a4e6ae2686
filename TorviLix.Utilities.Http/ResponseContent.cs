/*
 * Result of every HttpUtil call: parsed content, HTTP status and optional error messages.
 */
using System.Collections.Generic;
using System.Net;

namespace TorviLix.Utilities.Http
{
    public class ResponseContent<T>
    {
        public T Content { get; set; }
        public HttpStatusCode Status { get; set; }
        public Dictionary<string, List<string>> Errors { get; set; }
    }
}
