/*
 * Result codes for adb commands; the shown code treats every code other than Succeed as failure.
 */
namespace RALNOVIA.M3App.Helpers
{
    internal enum CmdErrCode
    {
        Failed,
        Succeed,
        Error
    }
}
