// Stand-in for the maker's TorviLix.Utilities.Common: the ISaver<T> contract HttpUtil checks before
// sending a body (an object that can hand back a copy of itself trimmed for saving).

namespace TorviLix.Utilities.Common;

public interface ISaver<T>
{
    T StripItemsForSaving();
}
