/*
 * Envelope that replies are deserialized into before Content is copied out.
 */
using System.Collections.Generic;

namespace TorviLix.Utilities.Http
{
    public class GetResponse<T>
    {
        public T Content { get; set; }
        public Dictionary<string, List<string>> Errors { get; set; }
    }


}
