// Stand-in for the Microsoft.AppCenter.Crashes package, which can't be had here: the service that
// AppCenter.Start is handed (crash reports have nowhere to go on this device).
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
