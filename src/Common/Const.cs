/*
 * Holds fixed names and keys shared across the app. These are folder names joined under the
 * firmware directory by StaticData, relative URIs of the English and Chinese language resource
 * dictionaries, and a block of text keys. Each key string equals its own field name, and code
 * passes it to Global.GetLanguageValue, which hands it to whatever LanguageService.OnGetValue
 * subscriber is attached and returns that text. Global, for example, passes P0058 to get the text
 * it shows as both device versions while a device read is in progress. The keys are static fields
 * rather than const, so they are read at run time.
 */
using System;

namespace RALNOVIA.M3App.Common
{
    internal static class Const
    {
        /// <summary>
        /// Folder name for custom images; StaticData joins it under the firmware directory to build
        /// FirmwareCustomImageDir.
        /// </summary>
        internal const string CUSTOM_IMAGE = "Custom_PIC";

        /// <summary>
        /// Folder name for custom videos; StaticData joins it under the firmware directory to build
        /// FirmwareCustomVideoDir.
        /// </summary>
        internal const string CUSTOM_VIDEO = "VIDEO";

        internal const string FIRMWARE = "firmware";

        /// <summary>
        /// RelativeOrAbsolute leaves this backslash path relative, so it is resolved against
        /// whatever base the loading code supplies rather than against the working directory here.
        /// </summary>
        internal static Uri EnglishResourceUri { get; } = new Uri("Themes\\Lan\\Lan.en-us.xaml", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Same form as the English URI; only the file name differs, so the two dictionaries are
        /// expected to sit side by side in Themes\Lan.
        /// </summary>
        internal static Uri ChineseResourceUri { get; } = new Uri("Themes\\Lan\\Lan.zh-cn.xaml", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Text keys start here and run in hex order from P0000 to P005B. Each value repeats the
        /// field name exactly, so a key can be renamed or moved without changing what is looked up.
        /// </summary>
        internal static string P0000 = "P0000";
        internal static string P0001 = "P0001";
        internal static string P0002 = "P0002";
        internal static string P0003 = "P0003";
        internal static string P0004 = "P0004";
        internal static string P0005 = "P0005";
        internal static string P0006 = "P0006";
        internal static string P0007 = "P0007";
        internal static string P0008 = "P0008";
        internal static string P0009 = "P0009";
        internal static string P000A = "P000A";
        internal static string P000B = "P000B";
        internal static string P000C = "P000C";
        internal static string P000D = "P000D";
        internal static string P000E = "P000E";
        internal static string P000F = "P000F";
        internal static string P0010 = "P0010";
        internal static string P0011 = "P0011";
        internal static string P0012 = "P0012";
        internal static string P0013 = "P0013";
        internal static string P0014 = "P0014";
        internal static string P0015 = "P0015";
        internal static string P0016 = "P0016";
        internal static string P0017 = "P0017";
        internal static string P0018 = "P0018";
        internal static string P0019 = "P0019";
        internal static string P001A = "P001A";
        internal static string P001B = "P001B";
        internal static string P001C = "P001C";
        internal static string P001D = "P001D";
        internal static string P001E = "P001E";
        internal static string P001F = "P001F";
        internal static string P0020 = "P0020";
        internal static string P0021 = "P0021";
        internal static string P0022 = "P0022";
        internal static string P0023 = "P0023";
        internal static string P0024 = "P0024";
        internal static string P0025 = "P0025";
        internal static string P0026 = "P0026";
        internal static string P0027 = "P0027";
        internal static string P0028 = "P0028";
        internal static string P0029 = "P0029";
        internal static string P002A = "P002A";
        internal static string P002B = "P002B";
        internal static string P002C = "P002C";
        internal static string P002D = "P002D";
        internal static string P002E = "P002E";
        internal static string P002F = "P002F";
        internal static string P0030 = "P0030";
        internal static string P0031 = "P0031";
        internal static string P0032 = "P0032";
        internal static string P0033 = "P0033";
        internal static string P0034 = "P0034";
        internal static string P0035 = "P0035";
        internal static string P0036 = "P0036";
        internal static string P0037 = "P0037";
        internal static string P0038 = "P0038";
        internal static string P0039 = "P0039";
        internal static string P003A = "P003A";
        internal static string P003B = "P003B";
        internal static string P003C = "P003C";
        internal static string P003D = "P003D";
        internal static string P003E = "P003E";
        internal static string P003F = "P003F";
        internal static string P0040 = "P0040";
        internal static string P0041 = "P0041";
        internal static string P0042 = "P0042";
        internal static string P0043 = "P0043";
        internal static string P0044 = "P0044";
        internal static string P0045 = "P0045";
        internal static string P0046 = "P0046";
        internal static string P0047 = "P0047";
        internal static string P0048 = "P0048";
        internal static string P0049 = "P0049";
        internal static string P004A = "P004A";
        internal static string P004B = "P004B";
        internal static string P004C = "P004C";
        internal static string P004D = "P004D";
        internal static string P004E = "P004E";
        internal static string P004F = "P004F";
        internal static string P0050 = "P0050";
        internal static string P0051 = "P0051";
        internal static string P0052 = "P0052";
        internal static string P0053 = "P0053";
        internal static string P0054 = "P0054";
        internal static string P0055 = "P0055";
        internal static string P0056 = "P0056";
        internal static string P0057 = "P0057";
        /// <summary>
        /// Global looks this key up and publishes the result as both the software and firmware
        /// version while a device read runs.
        /// </summary>
        internal static string P0058 = "P0058";
        internal static string P0059 = "P0059";
        internal static string P005A = "P005A";
        internal static string P005B = "P005B";
    }
}
