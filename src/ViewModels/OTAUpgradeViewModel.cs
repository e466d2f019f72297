/*
 * Gates a firmware upgrade screen behind a password check and keeps a 10-minute inactivity timer
 * that logs the user out, with every command refreshing LastLoginTime. After login, Refresh syncs
 * the local OTA folder with a remote OTA.config: it compares ConfigVer, downloads any listed files
 * that are missing, replaces the local config and deletes folders and files the new config no
 * longer lists. LoadOTAFile then lists each version folder, and SelectFileItem shows that folder's
 * change log. Upgrade collects the chosen folder's .bin and .img files, asks for confirmation,
 * reboots the device into its loader, polls until the device reports a usable state, and passes
 * the files to StartUpgrade, which writes them and resets the device.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;
using RALNOVIA.M3App.Services;
using MessageBox = RALNOVIA.M3App.Services.MessageBox;

namespace RALNOVIA.M3App.ViewModels
{

    internal partial class OTAUpgradeViewModel : ViewModelBase
    {
        /// <summary>
        /// Token source for the one login-timeout watcher; LoginTimeOutCheck cancels and replaces
        /// it on each login.
        /// </summary>
        CancellationTokenSource cts;


        [ObservableProperty]
        private string password;
        [ObservableProperty]
        private string updateVer;
        [ObservableProperty]
        private string updateLog;
        [ObservableProperty]
        private bool isLogined;
        [ObservableProperty]
        private bool isChecked;
        /// <summary>
        /// Set while StartUpgrade runs; UpgradeConfirm and the timeout watcher clear it.
        /// </summary>
        [ObservableProperty]
        private bool isUpgradeing;
        /// <summary>
        /// Besides showing the check panel, this acts as a guard in Refresh: while it is true,
        /// Refresh returns early without starting another check.
        /// </summary>
        [ObservableProperty]
        private bool isOpenCheckFile;
        [ObservableProperty]
        private bool isCheckFileError;
        [ObservableProperty]
        private string checkFileMessage;
        [ObservableProperty]
        private string fileDownloadProgress;
        [ObservableProperty]
        private bool isOpenUpgrade;
        [ObservableProperty]
        private bool isOpenUpgradeConfirm;
        [ObservableProperty]
        private string upgradeMessage;
        [ObservableProperty]
        private FileItem selectedFileItem;
        /// <summary>
        /// Turned off for the whole of Upgrade and turned back on in its finally block, whatever
        /// path Upgrade takes.
        /// </summary>
        [ObservableProperty]
        private bool isEnabledUpgrade;

        public ObservableCollection<FileItem> FileList { get; set; }


        /// <summary>
        /// Activity timestamp, not only the login time: each command sets it to now, and the
        /// watcher compares it with the clock. Starting at MinValue means any check made before a
        /// login counts as expired.
        /// </summary>
        private DateTime LastLoginTime
        {
            get; set;
        }

        public OTAUpgradeViewModel()
        {
            LastLoginTime = DateTime.MinValue;
            FileList = new ObservableCollection<FileItem>();
        }



        [RelayCommand]
        private async Task Login()
        {
            if (!AgentViewModel.CheckPassword(Password))
            {
                return;
            }

            // The password is cleared once accepted; a rejected password leaves every property as
            // it was.
            Password = "";
            LastLoginTime = DateTime.Now;
            IsLogined = true;
            IsEnabledUpgrade = true;
            // The watcher starts before Refresh, so the file check already runs inside the
            // 10-minute window.
            LoginTimeOutCheck();
            await Refresh();
        }


        [RelayCommand]
        private async Task SelectFileItem(object obj)
        {
            LastLoginTime = DateTime.Now;

            // obj comes from the view; anything that is not a FileItem gives null, which clears
            // the version text and the log.
            SelectedFileItem = obj as FileItem;
            if (SelectedFileItem == null)
            {
                UpdateVer = "";
                UpdateLog = "";
                return;
            }
            UpdateVer = SelectedFileItem.Name;
            // The change log is read from UpdateLog.txt in the version's own folder; if that file
            // is missing the log is empty rather than an error.
            var logPath = Path.Combine(SelectedFileItem.Path, "UpdateLog.txt");
            if (!File.Exists(logPath))
            {
                UpdateLog = "";
                return;
            }
            UpdateLog = await File.ReadAllTextAsync(logPath);
        }


        [RelayCommand]
        private async Task Upgrade()
        {
            try
            {
                IsEnabledUpgrade = false;
                LastLoginTime = DateTime.Now;

                if (SelectedFileItem == null)
                {
                    MessageBox.Show(Global.GetLanguageValue(Const.P0037), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The folder is rebuilt from FirmwareOTADir and the item's Name instead of
                // SelectedFileItem.Path; for items made by LoadOTAFile the two are the same.
                var dirPath = Path.Combine(StaticData.FirmwareOTADir, SelectedFileItem.Name);

                string binFilePath = "";
                List<string> imgFilePathList = new List<string>();
                // Only top-level files are scanned. If several .bin files exist, the last one
                // returned by Directory.GetFiles is used, while every .img file is kept.
                foreach (var filePath in Directory.GetFiles(dirPath))
                {
                    var extension = Path.GetExtension(filePath);
                    if (extension == ".bin")
                    {
                        binFilePath = filePath;
                    }
                    else if (extension == ".img")
                    {
                        imgFilePathList.Add(filePath);
                    }
                }

                if (string.IsNullOrEmpty(binFilePath) && imgFilePathList.Count == 0)
                {
                    MessageBox.Show(Global.GetLanguageValue(Const.P0038), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Confirmation is asked only after usable files are found and before the device is
                // touched.
                if (MessageBox.Show(Global.GetLanguageValue(Const.P0000), Global.GetLanguageValue(Const.P0001), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The device is polled only if the reboot reported success; otherwise cmdResult
                // keeps its initial Error value and the warning below is shown.
                var rebootResult = await AdbHelper.RebootLoader();
                var cmdResult = new CmdResult(CmdErrCode.Error, "", "");

                if (rebootResult.Code == CmdErrCode.Succeed)
                {
                    // Up to five queries, each after a 3-second wait, so the device gets roughly
                    // 15 seconds plus query time to appear.
                    for (int i = 0; i < 5; i++)
                    {
                        await Task.Delay(3000);
                        cmdResult = await BurnerTool.QueryDevice();
                        if (cmdResult.Code == CmdErrCode.Succeed && cmdResult.Data != null)
                        {
                            break;
                        }
                    }
                }
                Log.Information(cmdResult.Data ?? "");

                if (cmdResult.Code != CmdErrCode.Succeed || cmdResult.Data == null)
                {
                    MessageBox.Show(Global.GetLanguageValue(Const.P003B), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Reads the single character after the first '(' in the query output: "(1)"
                // passes, while "(0)" or no '(' shows the warning. A non-digit there, or a '(' at
                // the very end, throws, and the catch below handles it.
                var state = cmdResult.Data.IndexOf('(');
                if (state == -1 || Convert.ToInt32(cmdResult.Data.Substring(state + 1, 1)) == 0)
                {
                    MessageBox.Show(Global.GetLanguageValue(Const.P003B), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // StartUpgrade handles its own errors and dialogs; the finally below re-enables
                // the button only after it has returned.
                await StartUpgrade(binFilePath, imgFilePathList);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                MessageBox.Show(Global.GetLanguageValue(Const.P003D), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                IsEnabledUpgrade = true;
            }
        }

        [RelayCommand]
        private void UpgradeConfirm()
        {
            // Closes the result dialog and goes back to the version list, clearing the upgrading
            // flag.
            LastLoginTime = DateTime.Now;
            IsOpenUpgradeConfirm = false;
            IsUpgradeing = false;
            IsOpenUpgrade = true;
        }



        [RelayCommand]
        private async Task Refresh()
        {

            LastLoginTime = DateTime.Now;
            CheckFileMessage = "";

            // CheckFileMessage is cleared even when this returns early. After a failed check,
            // IsOpenCheckFile stays true with the error flag set, so further Refresh calls return
            // here until Ignore or the timeout clears it.
            if (IsOpenCheckFile)
            {
                return;
            }
            IsCheckFileError = false;
            IsOpenCheckFile = true;

            bool ret = await CheckOTAFile();
            if (!ret)
            {
                IsCheckFileError = true;
                return;
            }
            // Only a successful check closes the panel and loads the list straight away.
            IsOpenCheckFile = false;
            await LoadOTAFile();
            IsOpenUpgrade = true;
        }

        [RelayCommand]
        private async Task Ignore()
        {
            // Skips the remote check and lists the local version folders as they are.
            LastLoginTime = DateTime.Now;
            IsOpenCheckFile = false;
            await LoadOTAFile();
            IsOpenUpgrade = true;
        }


        private Task<bool> CheckOTAFile()
        {
            // The whole check runs on a thread-pool thread, so the message and progress properties
            // are set from that thread.
            return Task.Run(async () =>
            {
                try
                {
                    CheckFileMessage = Global.GetLanguageValue(Const.P000F);

                    var oldConfigFilePath = Path.Combine(StaticData.FirmwareOTADir, "OTA.config");
                    var newConfigFilePath = Path.Combine(StaticData.TempDownloadDir, "OTA", "OTA.config");


                    // The remote config is always downloaded to the temp folder before anything is
                    // compared; if that fails, nothing local has been changed.
                    if (!OssHelper.DownloadOSSFileProgress(newConfigFilePath, "firmware/OTA/OTA.config", null))
                    {
                        CheckFileMessage = Global.GetLanguageValue(Const.P0039) + "，" + Global.GetLanguageValue(Const.P003A);
                        return false;
                    }

                    // When the local config is missing, ReadOTAConfig returns an unfilled model
                    // instead of failing.
                    OTAConfigModel oldConfigFile = await ReadOTAConfig(oldConfigFilePath);
                    OTAConfigModel newConfigFile = await ReadOTAConfig(newConfigFilePath);

                    // Equal versions mean no downloads and no pruning, even if local files were
                    // removed by hand.
                    if (oldConfigFile.ConfigVer == newConfigFile.ConfigVer)
                    {
                        return true;
                    }

                    // Progress is shown before each file is handled: with 4 files, the third file
                    // shows 2/4 = 50%, so the display never reaches 100% here.
                    var fileCount = newConfigFile.FileData.Select(p => p.Value.Count).Sum();
                    var i = 0;
                    CheckFileMessage = Global.GetLanguageValue(Const.P000F) + "0%";
                    foreach (var item in newConfigFile.FileData)
                    {
                        var versionDir = Path.Combine(StaticData.FirmwareOTADir, item.Key);
                        foreach (var fileName in item.Value)
                        {
                            CheckFileMessage = Global.GetLanguageValue(Const.P000F) + (int)(i * 1.0 / fileCount * 100.0) + "%";

                            var file = Path.Combine(versionDir, fileName);
                            // Both checks stop a key or file name that resolves outside its base
                            // folder, such as a key of "../x", before anything is written or
                            // deleted.
                            if (!IsInsideDirectory(StaticData.FirmwareOTADir, versionDir) || !IsInsideDirectory(versionDir, file))
                            {
                                Log.Error("Invalid OTA config entry: " + item.Key + "/" + fileName);
                                CheckFileMessage = Global.GetLanguageValue(Const.P0039);
                                return false;
                            }
                            // Files that already exist count as done and are neither downloaded
                            // again nor verified.
                            if (File.Exists(file))
                            {
                                i++;
                                continue;
                            }
                            var ossKey = "firmware/OTA/" + item.Key + "/" + fileName;
                            if (!OssHelper.DownloadOSSFileProgress(file, ossKey, (msg) => { FileDownloadProgress = fileName + "=" + msg; }))
                            {
                                CheckFileMessage = Global.GetLanguageValue(Const.P0039) + "，" + Global.GetLanguageValue(Const.P0014) + "，" + ossKey;
                                return false;
                            }
                            i++;
                        }
                    }
                    // The local config is replaced only after every listed file is present, so an
                    // interrupted run keeps the old ConfigVer and is retried next time.
                    File.Copy(newConfigFilePath, oldConfigFilePath, true);

                    // Pruning: folders not named in the new config are deleted recursively, and
                    // within listed folders any file not listed is deleted, including
                    // UpdateLog.txt unless the config names it.
                    foreach (var imageDir in Directory.GetDirectories(StaticData.FirmwareOTADir))
                    {
                        var dirName = Path.GetFileName(imageDir);
                        if (newConfigFile.FileData.TryGetValue(dirName, out var imageFileList))
                        {
                            foreach (var file in Directory.GetFiles(imageDir))
                            {
                                if (!imageFileList.Contains(Path.GetFileName(file)))
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                        else
                        {
                            Directory.Delete(imageDir, true);
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    CheckFileMessage = Global.GetLanguageValue(Const.P0039);
                    return false;
                }
            });
        }

        /// <summary>
        /// True only when path lies strictly below baseDir, compared without regard to case.
        /// Appending the separator stops "C:\OTA2" from matching base "C:\OTA", and the length
        /// check rejects the base folder itself.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) && fullPath.Length > fullBase.Length;
        }

        private async Task LoadOTAFile()
        {
            // Creates the OTA folder if needed, rebuilds the list from its subfolders, and selects
            // the first one so its version and log appear.
            FileList.Clear();
            StaticData.CreateDir(StaticData.FirmwareOTADir);
            var dirs = Directory.GetDirectories(StaticData.FirmwareOTADir);
            foreach (var dir in dirs)
            {
                var fileItem = new FileItem();
                fileItem.Name = Path.GetFileName(dir);
                fileItem.Path = dir;
                FileList.Add(fileItem);
            }
            if (FileList.Count > 0)
            {
                await SelectFileItem(FileList[0]);
                FileList[0].IsSelected = true;
            }
        }


        /// <summary>
        /// The .bin is written first, and its failure stops the upgrade before any image. Every
        /// image is then tried even after one fails, and any failure skips the reset. The finally
        /// block opens the result dialog on every path.
        /// </summary>
        private async Task StartUpgrade(string binFilePath, List<string> imgFilePathList)
        {
            try
            {
                IsOpenUpgrade = false;
                IsUpgradeing = true;
                UpgradeMessage = Global.GetLanguageValue(Const.P003C);

                var ret = new CmdResult(CmdErrCode.Error, "", "");

                if (!string.IsNullOrEmpty(binFilePath))
                {
                    ret = await BurnerTool.WriteLoader(binFilePath);
                    Log.Information(ret.Data);

                    if (ret.Code != CmdErrCode.Succeed)
                    {
                        UpgradeMessage = Global.GetLanguageValue(Const.P003D);
                        IsOpenUpgradeConfirm = true;
                        return;
                    }
                }
                List<string> errList = new List<string>();

                foreach (var filePath in imgFilePathList)
                {
                    var imageName = Path.GetFileName(filePath);
                    // The partition name given to WriteImg is the image file name without its
                    // extension.
                    ret = await BurnerTool.WriteImg(Path.GetFileNameWithoutExtension(filePath), filePath);
                    Log.Information(ret.Data);

                    if (ret.Code != CmdErrCode.Succeed)
                    {
                        errList.Add(imageName);
                    }
                }

                if (errList.Count > 0)
                {
                    UpgradeMessage = Global.GetLanguageValue(Const.P003D);
                    return;
                }
                else
                {
                    var reboot = await BurnerTool.ResetDevice();
                    Log.Information(reboot.Data);
                    UpgradeMessage = Global.GetLanguageValue(Const.P003E);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                UpgradeMessage = Global.GetLanguageValue(Const.P003D);
            }
            finally
            {
                IsOpenUpgradeConfirm = true;
            }
        }


        private void LoginTimeOutCheck()
        {
            // Stops an earlier watcher so repeated logins don't leave several loops running.
            if (cts != null && !cts.IsCancellationRequested)
            {
                cts.Cancel();
                cts.Dispose();
                cts = null;
            }
            cts = new CancellationTokenSource();
            var token = cts.Token;
            // Checks once a second; once inactivity passes 10 minutes it closes the panels, logs
            // the user out and ends the loop.
            Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        // Example: last activity at 10:00:00 passes this test at the first check
                        // after 10:10:00.
                        if (DateTime.Now.AddMinutes(-10) > LastLoginTime)
                        {
                            IsOpenCheckFile = false;
                            IsOpenUpgrade = false;
                            IsUpgradeing = false;
                            IsLogined = false;
                            return;
                        }
                        await Task.Delay(1000);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    IsOpenCheckFile = false;
                    IsOpenUpgrade = false;
                    IsUpgradeing = false;
                    IsLogined = false;
                }
            }, token);
        }

        /// <summary>
        /// 读取OTA升级文件
        /// </summary>
        private async Task<OTAConfigModel> ReadOTAConfig(string path)
        {
            // Expected lines are key=value; blank lines, lines starting with '#', and lines with
            // no '=' or more than one '=' are skipped. ConfigVer sets the version, and any other
            // key is a version folder name with a comma-separated file list, e.g.
            // "V2=boot.bin,system.img". The key and the whole value are trimmed, but each file
            // name keeps any spaces around its comma.
            OTAConfigModel model = new OTAConfigModel();
            if (!File.Exists(path))
            {
                return model;
            }

            var lines = await File.ReadAllLinesAsync(path);
            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
                {
                    var sp = line.Split('=');
                    if (sp.Length != 2)
                    {
                        continue;
                    }
                    var key = sp[0].Trim();
                    var value = sp[1].Trim();
                    if (key == "ConfigVer")
                    {
                        model.ConfigVer = value;
                    }
                    else
                    {
                        List<string> files = new List<string>();
                        foreach (var item in value.Split(','))
                        {
                            files.Add(item);
                        }
                        model.FileData.Add(key, files);
                    }
                }
            }
            return model;
        }
    }
}
