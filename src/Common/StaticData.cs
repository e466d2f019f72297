/*
 * Computes, once in the static constructor, the folder layout under the application base
 * directory. Firmware holds OTA, FW and the custom image and video folders; Temp holds Download,
 * Firmware, Client and IVFile. The class also keeps the fixed custom media file names. Directories
 * are not created here; callers use CreateDir or create them as needed. It also parses M3.config
 * files into key-to-values dictionaries and checks whether the device answers an adb version
 * query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALNOVIA.M3App.Helpers;

namespace RALNOVIA.M3App.Common
{
    internal class StaticData
    {
        /// <summary>
        /// Six fixed bitmap names, Custom1.bmp to Custom6.bmp. VideoList below holds five, 1.mp4 to
        /// 5.mp4.
        /// </summary>
        public static List<string> ImageList { get; private set; }

        public static List<string> VideoList { get; private set; }

        public static string FirmwareDir { get; private set; } 
        
        public static string FirmwareOTADir { get; private set; }

        public static string FirmwareFWDir { get; private set; }

        public static string TempDir { get; private set; }
        public static string TempDownloadDir { get; private set; } 
        public static string TempFirmwareDir { get; private set; } 
        public static string TempIVFileDir { get; private set; }
        public static string TempClientDir { get; private set; }

        public static string FirmwareCustomImageDir { get; private set; }
        public static string FirmwareCustomVideoDir { get; private set; }

        /// <summary>
        /// Raised on every CheckDeviceIsOnline call with its result, including when USB is not
        /// connected.
        /// </summary>
        public static event Action<bool> DeviceStatusEvent;

        static StaticData()
        {            
            FirmwareDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware");
            FirmwareOTADir = Path.Combine(FirmwareDir, "OTA");
            FirmwareFWDir = Path.Combine(FirmwareDir, "FW");

            FirmwareCustomImageDir = Path.Combine(FirmwareDir, Const.CUSTOM_IMAGE);
            FirmwareCustomVideoDir = Path.Combine(FirmwareDir, Const.CUSTOM_VIDEO);

            TempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
            TempDownloadDir = Path.Combine(TempDir, "Download");
            TempFirmwareDir = Path.Combine(TempDir, "Firmware");
            TempClientDir = Path.Combine(TempDir, "Client");
            TempIVFileDir = Path.Combine(TempDir, "IVFile");

            ImageList = new List<string> { "Custom1.bmp", "Custom2.bmp", "Custom3.bmp", "Custom4.bmp", "Custom5.bmp", "Custom6.bmp" };
            VideoList = new List<string> { "1.mp4", "2.mp4", "3.mp4", "4.mp4", "5.mp4" };
        }

        /// <summary>
        /// Deletes recursively, so all contents go with the folder.
        /// </summary>
        public static void DeleteDir(string dirPath)
        {
            if(Directory.Exists(dirPath)) Directory.Delete(dirPath, true);
        }


        public static void CreateDir(string dirPath)
        {
            if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
        }

        public static void DeleteFile(string filePath)
        {
            if(File.Exists(filePath)) File.Delete(filePath);
        }

        /// <summary>
        /// Skips blank lines and lines starting with "#" or "info". Keeps only lines with exactly
        /// one '=', trimming key and value. For example "AppVersion = 1.2.3" gives AppVersion →
        /// ["1.2.3"], while "a=b=c" is skipped. A repeated key adds its values in file order.
        /// Returns an empty dictionary, never null, when the file is missing or empty.
        /// </summary>
        public static Dictionary<string, List<string>> ReadM3Config(string path) 
        {
            Dictionary<string, List<string>> dicConfig = new Dictionary<string, List<string>>();

            if (!File.Exists(path)) return dicConfig;

            string[] arrays = File.ReadAllLines(path);

            if (arrays.Length == 0) return dicConfig;

            foreach (var s in arrays)
            {
                if (string.IsNullOrEmpty(s)) continue;

                if (s.StartsWith("#") || s.StartsWith("info")) continue;

                string[] strs = s.Split('=');

                if (strs.Length != 2) continue;

                string key = strs[0].Trim();

                if(!dicConfig.ContainsKey(key)) dicConfig.Add(key, new List<string>());
                
                dicConfig[key].Add(strs[1].Trim());
            }

            return dicConfig;
        }

        /// <summary>
        /// Sends up to "times" version queries, waiting 1 s after each failure. The default 5 can
        /// take about 5 s when the device never answers. With USB disconnected, or times ≤ 0, no
        /// query is sent and the result is false.
        /// </summary>
        public static async Task<bool> CheckDeviceIsOnline(int times = 5)
        {
            bool isOnline = false;

            if (UsbHelper.Instance.UsbIsConnected)
            {
                while (times-- > 0)
                {
                    var result = await AdbHelper.QueryVersion();

                    if (result.Code == CmdErrCode.Succeed)
                    {
                        isOnline = true;
                        break;
                    }

                    await Task.Delay(1000);
                }
            }

            StaticData.DeviceStatusEvent?.Invoke(isOnline);

            return isOnline;
        }
    }
}
