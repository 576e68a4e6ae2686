// Stand-in for the CAD system's API that the service links to (a host program that is not rebuilt
// here): linking succeeds, so the service can start without the CAD system.

namespace DesignData.SYRORIX;

public enum MajorVersion
{
    V2023 = 2023,
}

public static class Linker
{
    public static bool Link(MajorVersion version, int minorVersion)
    {
        return true;
    }
}
