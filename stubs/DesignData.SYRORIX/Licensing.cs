// Stand-in for the CAD system's licensing: the checkout always refuses and no feature is held, so
// the licence check stays in force.

namespace DesignData.SYRORIX.Database;

public enum LicenseReturnCode
{
    Success = 0,
    NoLicenseAvailable = 1,
}

public enum LicenseFeatures
{
    SDS2ToolBoxDesigner,
}

public static class Licensing
{
    public static LicenseReturnCode Checkout()
    {
        return LicenseReturnCode.NoLicenseAvailable;
    }

    public static bool HasFeature(LicenseFeatures feature)
    {
        return false;
    }
}
