/*
 * Backs the main window by mirroring the device software and firmware versions that Global holds,
 * and it re-reads device info each time the device connects. On load it reads the local config,
 * starts a device read if Global can already send, then checks the remote client update info. A
 * language change is applied first, then saved to the INI, then announced.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;
using RALNOVIA.M3App.Views;

namespace RALNOVIA.M3App.ViewModels
{
	/// <summary>
	/// 主窗口
	/// </summary>
	internal partial class MainViewModel : ViewModelBase
	{
		[ObservableProperty]
		private string softwareVersion;

		[ObservableProperty]
		private string firmwareVersion;

		public MainViewModel()
		{
			SoftwareVersion = Global.Instance.DeviceSoftwareVersion;
			FirmwareVersion = Global.Instance.DeviceFirmwareVersion;
			// These handlers are attached to the Global singleton and are never removed, so Global
			// keeps this view model referenced.
			Global.Instance.DeviceSoftwareChanged += value => SoftwareVersion = value;
			Global.Instance.DeviceFirmwareChanged += value => FirmwareVersion = value;
			Global.Instance.DeviceConnectChangedEvent += connected =>
			{
				// Fire-and-forget: the caller does not await ReadDevice, so an exception from it
				// is not observed here.
				if (connected) _ = ReadDevice();
			};
		}

		public override async Task Loaded()
		{
			Global.Instance.ReadLocalConfigFile();

			if (Global.Instance.CanSend)
			{
				// This read is not awaited, so the update check below runs while the device is
				// still being read.
				_ = ReadDevice();
			}

			await CheckClientUpdate();
		}

		/// <summary>
		/// 切换语言并保存到 sys.ini
		/// </summary>
		/// <param name="language"></param>
		[RelayCommand]
		private void ChangeLanguage(Language language)
		{
			Global.Instance.LanService.Change(language);
			Global.Instance.WriteINI("Language", language.ToString());
			// SendChanged comes after WriteINI, so listeners that react to the announcement see
			// the new value already saved.
			Global.Instance.LanService.SendChanged();
		}

		/// <summary>
		/// 等待设备上线后读取设备信息
		/// </summary>
		private async Task ReadDevice()
		{
			if (await StaticData.CheckDeviceIsOnline())
			{
				await Global.Instance.ReadDeviceInfo();
			}
		}

		/// <summary>
		/// 检查客户端更新，有新版本时弹出更新窗口
		/// </summary>
		private async Task CheckClientUpdate()
		{
			try
			{
				var filePath = Path.Combine(StaticData.TempClientDir, "UpdateInfo.json");
				// If the download reports failure, info is null and the method returns without
				// showing anything.
				var info = await Task.Run(() => OssHelper.DownloadOSSFileProgress(filePath, "client/UpdateInfo.json", null)
					? JsonHelper.ToObject<UpdateInfo>(File.ReadAllText(filePath))
					: null);

				// Versions compare numerically; for example, "1.3.0" is newer than assembly
				// version 1.2.0.0. An unparsable Version string throws, and the catch below only
				// logs the message.
				if (info == null || new Version(info.Version) <= Assembly.GetExecutingAssembly().GetName().Version)
				{
					return;
				}

				var updateViewModel = new UpdateViewModel();
				updateViewModel.SetInfo(info);
				// ShowDialog blocks until the update window closes, so the await in Loaded does
				// not finish before then.
				new UpdateWindow { DataContext = updateViewModel, Owner = Application.Current.MainWindow }.ShowDialog();
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
			}
		}
	}
}
