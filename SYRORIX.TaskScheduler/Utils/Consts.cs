/*
 * A single shared read-only key string.
 */
using System.Threading.Tasks;

namespace SYRORIX.TaskScheduler.Utils;


public static class Consts
{
    public static readonly string JobType = "__interal__.JobType";
}
