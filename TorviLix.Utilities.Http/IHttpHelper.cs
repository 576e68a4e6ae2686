/*
 * Contract for the HTTP calls HttpUtil implements; each returns a ResponseContent carrying the
 * reply status and parsed content.
 */
using System.Threading.Tasks;

namespace TorviLix.Utilities.Http
{
    public interface IHttpHelper
    {
        Task<ResponseContent<T>> GetRequest<T>(string url, params QueryStringParam[] args);
        Task<ResponseContent<T>> PostRequest<T>(string url, T content);
        Task<ResponseContent<T>> PostRequest<T, Y>(string url, Y content);
        Task<ResponseContent<T>> DeleteRequest<T>(string url, params QueryStringParam[] args);
    }
}
