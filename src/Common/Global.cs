/*
 * Keeps one process-wide record of the connected device and the local firmware package, and tells
 * the UI about changes through events. ReadDeviceInfo runs the read in this order: publish Reading
 * and placeholder version text, query the software version over adb, pull the device's M3.config
 * into the temp firmware folder and parse it, then take the firmware version from its
 * ConfigVersion entry. The check methods compare that parsed device config and the reported
 * software version against the local Firmware\M3.config that ReadLocalConfigFile loads. The first
 * access to Instance also touches UsbHelper.Instance, which starts the USB watchers that feed
 * CanSend. Settings are kept in sys.ini under a single "default" section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;

namespace RALNOVIA.M3App.Common
{
    internal class Global 
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first access and does it only once, even if two
        /// threads ask at the same time.
        /// </summary>
        public static Global Instance => lazy.Value;
        public LanguageService LanService { get; }
        /// <summary>
        /// Cleared at the start of every pull and replaced only when a pull parses at least one
        /// entry, so after a failed read it is empty rather than stale.
        /// </summary>
        public Dictionary<string, List<string>> DeviceConfigFile { get; private set; }
        public Dictionary<string, List<string>> LocalConfigFile { get; private set; }
        /// <summary>
        /// Mirrors UsbHelper.UsbIsConnected. It is set once in the constructor and again on every
        /// ConnectChanged.
        /// </summary>
        public bool CanSend { get; private set; }        
        public string DeviceSoftwareVersion { get; private set; }
        public string DeviceFirmwareVersion { get; private set; }
        /// <summary>
        /// Raised from inside the UsbHelper callback, which runs on the WMI event thread, so UI
        /// subscribers must marshal to their own thread.
        /// </summary>
        public event Action<bool> DeviceConnectChangedEvent;
        public event Action<bool> ReadDeviceCompltedEvent;       
        public event Action<string> DeviceSoftwareChanged;
        public event Action<string> DeviceFirmwareChanged;
        public event Action<DeviceStatusEnum> DeviceStatusChanged;

        private static readonly Lazy<Global> lazy = new Lazy<Global>(() => new Global());

        private Global()
        {
            this.DeviceSoftwareVersion = "";
            this.DeviceFirmwareVersion = "";
            this.DeviceConfigFile = new Dictionary<string, List<string>>();
            this.LocalConfigFile = new Dictionary<string, List<string>>();
            this.LanService = new LanguageService();
            this.IniFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sys.ini");
            // The current state is read before the handler below is attached, so a change between
            // the two lines is only seen on the next event.
            this.CanSend = UsbHelper.Instance.UsbIsConnected;
            UsbHelper.Instance.ConnectChanged += (value) =>
            {
                CanSend = value;
                DeviceConnectChangedEvent?.Invoke(value);
            };
        }

        /// <summary>
        /// Returns null when no LanguageService.OnGetValue handler is attached, for example before
        /// the UI registers one.
        /// </summary>
        public static string GetLanguageValue(string key)
        {
            return Instance.LanService.GetValue(key);
        }

        /// <summary>
        /// Returns true only if the device config was pulled and parsed. If the pull fails, the
        /// software version already read is kept and only the firmware text is cleared. If any
        /// exception is thrown, both versions are cleared. The firmware step must follow the pull
        /// because it reads DeviceConfigFile.
        /// </summary>
        public async Task<bool> ReadDeviceInfo()
        {
            try
            {
                OnDeviceStatusChanged(DeviceStatusEnum.Reading);
                
                // Placeholder text stays visible until each read below replaces it.
                OnDeviceSoftwareChanged(GetLanguageValue(Const.P0058));
                OnDeviceFirmwareChanged(GetLanguageValue(Const.P0058));

                // Runs before the pull and does not affect the result; on failure it only clears
                // the software version.
                await ReadDeviceSoftwareVersion();

                if (!await PullDeviceM3Config())
                {
                    OnDeviceStatusChanged(DeviceStatusEnum.ReadNG);
                    OnDeviceFirmwareChanged("");
                    return false;
                }

                // If the pulled config has no usable ConfigVersion, this leaves the P0058
                // placeholder as the firmware version.
                await ReadDeviceFirmwareVersion();

                OnDeviceStatusChanged(DeviceStatusEnum.ReadOK);

                return true;
            }
            catch
            {
                OnDeviceStatusChanged(DeviceStatusEnum.ReadNG);
                OnDeviceSoftwareChanged("");
                OnDeviceFirmwareChanged("");

                return false;
            }
        }
                        
        /// <summary>
        /// Clearing first means a missing or empty Firmware\M3.config leaves LocalConfigFile empty
        /// and returns false. ReadM3Config returns an empty dictionary in those cases, never null.
        /// </summary>
        public bool ReadLocalConfigFile()
        {
            this.LocalConfigFile.Clear();

            Dictionary<string, List<string>> dicConfig = StaticData.ReadM3Config(@$"{StaticData.FirmwareDir}\M3.config");

            if (dicConfig == null || dicConfig.Count == 0) return false;

            this.LocalConfigFile = dicConfig;

            return true;
        }

        /// <summary>
        /// True only if the key exists. The list may still be empty, so callers also check Count.
        /// </summary>
        public bool GetConfigVersion(Dictionary<string, List<string>> dicConfig, out List<string> list) => dicConfig.TryGetValue("ConfigVersion", out list);

        /// <summary>
        /// Returns the first AppVersion value, or "" when the key is missing or has no values.
        /// </summary>
        public string GetAppVersion(Dictionary<string, List<string>> dicConfig)
        {
            dicConfig.TryGetValue("AppVersion", out var list);

            if (list == null || list.Count == 0) return "";
            else return list[0];
        }

        public bool GetAppVersion(Dictionary<string, List<string>> dicConfig, out List<string> list) => dicConfig.TryGetValue("AppVersion", out list);

        /// <summary>
        /// Compares only the first ConfigVersion value of each side, as an exact ordinal string
        /// match. For example "1.2" and "1.2" match, but "1.2" and "1.2.0" do not. Returns false
        /// when either side lacks the key.
        /// </summary>
        public bool CheckVersionIsSame()
        {
            this.GetConfigVersion(this.DeviceConfigFile, out List<string> listDevice);

            this.GetConfigVersion(this.LocalConfigFile, out List<string> listLocal);

            if (listDevice == null || listDevice.Count == 0 || listLocal == null || listLocal.Count == 0) return false;

            if (listDevice[0] != listLocal[0]) return false;

            return true;
        }

        public bool CheckSoftwareVersionIsUpdate()
        {
            try
            {
                this.GetAppVersion(this.LocalConfigFile, out List<string> list);

                if (list == null || list.Count == 0 || string.IsNullOrEmpty(list[0])) return false;

                string[] strs1 = list[0].Split('.');

                Version ver1 = new Version(Convert.ToInt32(strs1[0]), Convert.ToInt32(strs1[1]), Convert.ToInt32(strs1[2]));

                string[] strs2 = this.DeviceSoftwareVersion.Split('.');

                Version ver2 = new Version(Convert.ToInt32(strs2[0]), Convert.ToInt32(strs2[1]), Convert.ToInt32(strs2[2]));

                return ver1 > ver2;
            }
            catch
            {
                return false;
            }
        }

        #region 读取设备任务

        /// <summary>
        /// Deletes any earlier copy first so the existence check below can only see the file from
        /// this pull. After one failed pull it retries up to 20 more times at 100 ms intervals
        /// (2000 / 100), then polls for up to about 2 s for the file to appear before parsing it.
        /// </summary>
        private async Task<bool> PullDeviceM3Config()
        {
            this.DeviceConfigFile.Clear();

            // The temp folder may not exist yet; StaticData only computes the path.
            if (!Directory.Exists(StaticData.TempFirmwareDir)) Directory.CreateDirectory(StaticData.TempFirmwareDir);

            string path = Path.Combine(StaticData.TempFirmwareDir, "M3.config");

            if (File.Exists(path)) File.Delete(path);

            CmdResult result = await AdbHelper.Pull(path, "M3.config");

            if (result.Code != CmdErrCode.Succeed)
            {
                int ticks = 2000;
                while (ticks > 0)
                {
                    result = await AdbHelper.Pull(path, "M3.config");
                    if (result.Code == CmdErrCode.Succeed) break;

                    ticks -= 100;
                    await Task.Delay(100);
                }
            }

            if (result.Code == CmdErrCode.Succeed)
            {
                bool isExists = false;

                // isExists is captured and written inside the lambda. Awaiting the task ensures
                // the write has happened before the check below.
                await Task.Run(async () =>
                {
                    int ticks = 2000;
                    while (ticks > 0)
                    {
                        isExists = File.Exists(path);

                        if (isExists) break;

                        ticks -= 100;

                        await Task.Delay(100);
                    }
                });

                if (isExists)
                {
                    Dictionary<string, List<string>> dicConfig = StaticData.ReadM3Config(path);

                    if (dicConfig != null && dicConfig.Count > 0)
                    {
                        this.DeviceConfigFile = dicConfig;
                        return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Uses the same retry as the pull: one try plus up to 20 more at 100 ms. Only the first
        /// CRLF-separated line of the reply is used, and the version is the text after its first
        /// '='. A first line of "version=1.2.3" yields "1.2.3"; "a=b=c" yields "b".
        /// </summary>
        private async Task ReadDeviceSoftwareVersion()
        {
            CmdResult result = await AdbHelper.QueryVersion();

            if (result.Code != CmdErrCode.Succeed)
            {
                int ticks = 2000;
                while (ticks > 0)
                {
                    result = await AdbHelper.QueryVersion();
                    if (result.Code == CmdErrCode.Succeed) break;

                    ticks -= 100;
                    await Task.Delay(100);
                }
            }

            if (result.Code == CmdErrCode.Succeed)
            {
                // A null Data makes strs null and falls through to clearing the text below.
                string[] strs = result.Data?.Split("\r\n");

                if (strs != null && strs.Length > 0)
                {
                    string[] strs1 = strs[0].Split("=");

                    if (strs1.Length > 1)
                    {
                        this.OnDeviceSoftwareChanged(strs1[1]);
                        return;
                    }
                }
            }

            // 未读到版本时清空“读取中”的提示
            this.OnDeviceSoftwareChanged("");
        }

        /// <summary>
        /// Does its work synchronously and returns a completed Task so ReadDeviceInfo can await it
        /// like the other steps.
        /// </summary>
        private Task ReadDeviceFirmwareVersion()
        {
            if (this.GetConfigVersion(this.DeviceConfigFile, out List<string> list))
            {
                if (list?.Count > 0)
                    this.OnDeviceFirmwareChanged(list[0]);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Null becomes empty, so CheckSoftwareVersionIsUpdate can call Split on
        /// DeviceSoftwareVersion without a null check.
        /// </summary>
        private void OnDeviceSoftwareChanged(string value)
        {
            DeviceSoftwareVersion = value ?? string.Empty;
            DeviceSoftwareChanged?.Invoke(DeviceSoftwareVersion);
        }

        private void OnDeviceFirmwareChanged(string value)
        {
            DeviceFirmwareVersion = value ?? string.Empty;
            DeviceFirmwareChanged?.Invoke(DeviceFirmwareVersion);
        }

        private void OnDeviceStatusChanged(DeviceStatusEnum status)
        {
            this.DeviceStatusChanged?.Invoke(status);
        }

        #endregion

        #region 系统配置INI文件

        /// <summary>
        /// Set in the constructor to sys.ini in the application base directory.
        /// </summary>
        private string IniFilePath;

        /// <summary>
        /// Creates an empty file if none exists. The stream from File.Create is disposed at once so
        /// the file handle is released before INIHelper writes.
        /// </summary>
        public void WriteINI(string key, string value)
        {
            if (!File.Exists(this.IniFilePath))
            {
                File.Create(this.IniFilePath).Dispose();
            }
            INIHelper.Write("default", key, value, this.IniFilePath);
        }

        /// <summary>
        /// Returns "" when sys.ini does not exist yet, for example before the first WriteINI.
        /// </summary>
        public string ReadINI(string key)
        {
            if (!File.Exists(this.IniFilePath)) return "";

            return INIHelper.Read("default", key, this.IniFilePath);
        }

        #endregion

    }

    /// <summary>
    /// Holds no translations itself. Lookups and switches are handed to whatever handlers the UI
    /// attaches to these events.
    /// </summary>
    internal class LanguageService
    {
        public Language CurrentLanguage { get; }

        /// <summary>
        /// 切换语言
        /// </summary>
        public event Action<Language> OnChange;

        /// <summary>
        /// 取值
        /// </summary>
        public event Func<string, string> OnGetValue;

        /// <summary>
        /// 语言改变事件
        /// </summary>
        public event Action OnChangedEvent;

        /// <summary>
        /// 切换语言
        /// </summary>
        /// <param name="language"></param>
        public void Change(Language language)
        {
            // Raises only OnChange. OnChangedEvent fires only when SendChanged is called
            // separately.
            this.OnChange?.Invoke(language);
        }

        /// <summary>
        /// 语言改变后
        /// </summary>
        public void SendChanged()
        {
            this.OnChangedEvent?.Invoke();
        }

        /// <summary>
        /// With several OnGetValue handlers attached, the multicast call returns the last handler's
        /// result; with none it returns null.
        /// </summary>
        public string GetValue(string key)
        {
            return OnGetValue?.Invoke(key);
        }
    }
}
