/*
 * Puts an agent screen behind a password and lets a logged-in agent push a 240x320 BMP to the
 * device as its logo. Login checks the password, clears it, stamps the activity time, sets
 * IsLogined and starts a background watcher. The watcher ends the session after ten minutes with
 * no activity. Choosing a file or starting an update refreshes LastLoginTime, which keeps the
 * session alive.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Services;
using MessageBox = RALNOVIA.M3App.Services.MessageBox;

namespace RALNOVIA.M3App.ViewModels
{
    internal partial class AgentViewModel : ViewModelBase
    {
        [ObservableProperty]
        private bool isLogined;

        [ObservableProperty]
        private string password;

        [ObservableProperty]
        private string imagePath;

        /// <summary>
        /// Time of the last agent activity. Commands write it and the watcher task reads it from
        /// another thread, with no locking.
        /// </summary>
        private DateTime LastLoginTime { get;set; }

        private CancellationTokenSource cts;

        public AgentViewModel()
        {
            // MinValue means any expiry check made before a login counts as expired.
            LastLoginTime = DateTime.MinValue;
        }

        [RelayCommand]
        private void Login()
        {
            // CheckPassword shows its own message on failure, so Login only returns.
            if (!CheckPassword(Password))
            {
                return;
            }

            Password = "";
            // Must be set before LoginTimeOutCheck runs; with MinValue still in place the watcher
            // would log out on its first pass.
            LastLoginTime = DateTime.Now;
            IsLogined = true;
            LoginTimeOutCheck();
        }

        /// <summary>
        /// 检查代理商密码，为空或错误时提示并返回false
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        internal static bool CheckPassword(string password)
        {
            // A null or empty password gets its own message before any hashing is done.
            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show(Global.GetLanguageValue(Const.P0009), Global.GetLanguageValue(Const.P0001));
                return false;
            }

            // The string != operator compares ordinally and case-sensitively, so this only matches
            // if MD5Helper.md5 returns the same uppercase hex form.
            if (MD5Helper.md5(password) != "2C096268AB4B8AE3C60D5216E80F1064")
            {
                MessageBox.Show(Global.GetLanguageValue(Const.P000A), Global.GetLanguageValue(Const.P0001));
                return false;
            }

            return true;
        }

        [RelayCommand]
        private void SelectImageFile(object obj)
        {
            // Opening the dialog counts as activity and pushes back the ten-minute logout.
            LastLoginTime = DateTime.Now;
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "Image file(*.bmp)|*.bmp";
            open.Title = "Select file";
            if (open.ShowDialog() == true)
            {
                ImagePath = open.FileName;
            }
        }

        [RelayCommand]
        private async Task StartUpdate(object obj)
        {
            LastLoginTime = DateTime.Now;
            // Checks run from cheapest to costliest: empty path, missing file, CanSend, image
            // size, then user confirmation.
            if(string.IsNullOrEmpty(ImagePath))
            {
                MessageBox.Show(Global.GetLanguageValue(Const.P0049), Global.GetLanguageValue(Const.P0001));
                return;
            }
            try
            {
                if (!File.Exists(ImagePath))
                {
                    MessageBox.Show(Global.GetLanguageValue(Const.P004A) + ", " + ImagePath, Global.GetLanguageValue(Const.P0001));
                    return;
                }

                if (!Global.Instance.CanSend)
                {
                    MessageBox.Show(Global.GetLanguageValue(Const.P004C), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // If the file is not a readable image, Bitmap throws; the catch below then reports
                // it as a general failure.
                using (Bitmap bmp = new Bitmap(ImagePath))
                {
                    // Only exactly 240 wide by 320 tall passes; a 320x240 image is rejected.
                    if(bmp.Width != 240 || bmp.Height != 320)
                    {
                        MessageBox.Show(Global.GetLanguageValue(Const.P004B), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (MessageBox.Show(Global.GetLanguageValue(Const.P0045), Global.GetLanguageValue(Const.P0001), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // Any result code other than Succeed counts as a failed push.
                    if ((await AdbHelper.Push(ImagePath, "/SYS/Logo/logo.bmp")).Code != CmdErrCode.Succeed)
                    {
                        MessageBox.Show(Global.GetLanguageValue(Const.P0047), Global.GetLanguageValue(Const.P0001));
                        return;
                    }
                    MessageBox.Show(Global.GetLanguageValue(Const.P0046), Global.GetLanguageValue(Const.P0001));
                    return;
                }
            }
            catch(Exception ex)
            {
                Serilog.Log.Error(ex.Message);
                MessageBox.Show(Global.GetLanguageValue(Const.P0048), Global.GetLanguageValue(Const.P0001));
            }
        }

        private void LoginTimeOutCheck()
        {
            // Cancels any earlier watcher, so repeated logins don't leave several loops running.
            if (cts != null && cts.IsCancellationRequested == false)
            {
                cts.Cancel();
                cts.Dispose();
                cts = null;
            }

            cts = new CancellationTokenSource();
            var token = cts.Token;
            Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        // Example: last activity at 10:00:00; at 10:00:01 plus ten minutes, Now
                        // minus ten minutes is 10:00:01, which is later than 10:00:00, so the
                        // session ends.
                        if(DateTime.Now.AddMinutes(-10) > LastLoginTime)
                        {
                            IsLogined = false;
                            return;
                        }
                        // The delay takes no token, so a cancel is only noticed when the loop
                        // condition is next checked, up to a second later.
                        await Task.Delay(1000);
                    }
                }
                catch(Exception ex)
                {
                    // Any error in the watcher ends the session rather than leaving it open
                    // without a timeout.
                    Serilog.Log.Error(ex.Message);
                    IsLogined = false;
                }
            }, token);
        }
    }
}
