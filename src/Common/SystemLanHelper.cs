namespace RALNOVIA.M3App.Common
{
    public enum Language
    {
        /// <summary>
        /// 中文
        /// </summary>
        Chinese,

        /// <summary>
        /// 英文
        /// </summary>
        Enghish
    }

    internal class SysLanHelper
    {
    }
}
