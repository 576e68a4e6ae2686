/*
 * Name and value pair that GetRequest and DeleteRequest join into a URL query string.
 */
namespace TorviLix.Utilities.Http
{
    public struct QueryStringParam
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public QueryStringParam(string name, string value)
        {
            Name = name; 
            Value = value;
        }
    }
}
