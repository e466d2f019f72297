/*
 * Read states that Global.ReadDeviceInfo reports through DeviceStatusChanged: Reading first, then
 * ReadOK or ReadNG.
 */
namespace RALNOVIA.M3App.Models
{
    public enum DeviceStatusEnum
    {
        UnConnect,
        ReadOK,
        ReadNG,
        Reading
    }
}
