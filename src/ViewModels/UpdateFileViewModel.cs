/*
 * Drives the firmware update page. It keeps a localized device status text and runs the update
 * sequence through AdbHelper: clear the device, push pictures, optionally install the app, replace
 * the FW folder, push the config, sync, then reboot. Events from Global and LanService refresh the
 * status text. The LanService event also re-resolves the last update message from its stored key.
 * Progress values are random numbers inside a fixed band for each step, so they show the stage
 * reached rather than measured progress.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using System.Windows;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;
using RALNOVIA.M3App.Services;

namespace RALNOVIA.M3App.ViewModels
{
	internal partial class UpdateFileViewModel : ViewModelBase
	{
		[ObservableProperty]
		private string message;

		[ObservableProperty]
		private string fWStatusMessage;

		[ObservableProperty]
		private bool usbIsConnected;

		[ObservableProperty]
		private bool isUpdateing;

		[ObservableProperty]
		private bool showUpdateConfirm;

		[ObservableProperty]
		private int updateProgressValue;

		[ObservableProperty]
		private string updateMessage;

		/// <summary>
		/// Localization key of the last update message, kept so LanOnChanged can resolve the text
		/// again; an empty key means no message.
		/// </summary>
		string CurrentMessageKey = "";

		/// <summary>
		/// Last status given to UpdateStatus, reused when LanService changes so the text can be
		/// rebuilt.
		/// </summary>
		private DeviceStatusEnum DeviceStatus;

		/// <summary>
		/// After subscribing, applies the current CanSend state so that a disconnected device shows
		/// its status text before any event fires.
		/// </summary>
		public UpdateFileViewModel()
		{
			Global.Instance.LanService.OnChangedEvent += LanOnChanged;
			Global.Instance.DeviceConnectChangedEvent += SetConnected;
			Global.Instance.DeviceStatusChanged += Instance_DeviceStatusChanged;
			SetConnected(Global.Instance.CanSend);
		}

		private void Instance_DeviceStatusChanged(DeviceStatusEnum status)
		{
			UpdateStatus(status);
		}

		private void LanOnChanged()
		{
			UpdateStatus(DeviceStatus);
			SetUpdateMessage(CurrentMessageKey);
		}

		/// <summary>
		/// Only a disconnect changes the status text here; after a connect, the status is left to
		/// DeviceStatusChanged.
		/// </summary>
		private void SetConnected(bool connected)
		{
			this.UsbIsConnected = connected;
			if (!this.UsbIsConnected)
			{
				UpdateStatus(DeviceStatusEnum.UnConnect);
			}
		}

		/// <summary>
		/// 更新程序到设备
		/// </summary>
		/// <returns></returns>
		[RelayCommand]
		private async Task UpdateFirmwareToDevice()
		{
			// Checks UsbHelper's own flag rather than UsbIsConnected, and returns after a notice
			// without touching any update state.
			if (!UsbHelper.Instance.UsbIsConnected)
			{
				Services.MessageBox.Show(Global.GetLanguageValue(Const.P0006), Global.GetLanguageValue(Const.P0001), MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			if (Services.MessageBox.Show(Global.GetLanguageValue(Const.P0000), Global.GetLanguageValue(Const.P0001), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}

			// Every early return in this block still runs finally, so ShowUpdateConfirm becomes
			// true on success, failure and exception alike, while IsUpdateing stays true until
			// UpdateFirmwareComplete.
			try
			{
				ShowUpdateConfirm = false;
				IsUpdateing = true;

				SetUpdateMessage(Const.P0030);

				Random random = new Random();
				UpdateProgressValue = random.Next(0, 10);

				//1、删除设备端图片文件
				var delState = await AdbHelper.Clear();
				// A failed clear stops the update with P0031 before anything is pushed.
				if (delState.Code != CmdErrCode.Succeed)
				{
					SetUpdateMessage(Const.P0031);
					return;
				}

				//2、 更新图片到设备
				await UpdatePICToDevice("9-16");
				UpdateProgressValue = random.Next(10, 30);
				await UpdatePICToDevice("16-9");
				UpdateProgressValue = random.Next(30, 50);

				//3、 安装应用程序
				bool appIsOk = true;
				if (Global.Instance.CheckSoftwareVersionIsUpdate())
				{
					//是否需要更新app
					var appVersion = Global.Instance.GetAppVersion(Global.Instance.LocalConfigFile);
					var local = Path.Combine(StaticData.FirmwareDir, "APP", appVersion + ".apk");
					//安装程序
					var appInstalled = await AdbHelper.Install(local);
					if (appInstalled.Code != CmdErrCode.Succeed)
					{
						appIsOk = false;
					}
				}

				//4、 删除设备端FW文件夹
				string localPath = StaticData.FirmwareFWDir;
				string devicePath = "FW";
				var fwDeleted = await AdbHelper.Delete(devicePath);
				if (fwDeleted.Code != CmdErrCode.Succeed)
				{
					SetUpdateMessage(Const.P0033);
					return;
				}

				//5、推送 FW 文件夹到设备
				var pushFw = await AdbHelper.Push(localPath, devicePath);
				if (pushFw.Code != CmdErrCode.Succeed)
				{
					SetUpdateMessage(Const.P0034);
					return;
				}
				UpdateProgressValue = random.Next(50, 70);

				//6、推送更新配置文件
				localPath = Path.Combine(StaticData.FirmwareDir, "M3.config");
				devicePath = "M3.config";
				var pushConfig = await AdbHelper.Push(localPath, devicePath);
				if (pushConfig.Code != CmdErrCode.Succeed)
				{
					SetUpdateMessage(Const.P0035);
					return;
				}
				UpdateProgressValue = random.Next(70, 75);

				//7、 同步设备
				await AdbHelper.Sync();
				// Each pass takes a random value between neighbouring bands and then waits one
				// second. For example, the first pass gives 75..79 and the last gives 95..98, so
				// there are five steps over about five seconds.
				int[] list = { 75, 80, 85, 90, 95, 99 };
				for (int i = 0; i < list.Length - 1; i++)
				{
					UpdateProgressValue = random.Next(list[i], list[i + 1]);
					//休眠1秒
					await Task.Delay(1000);
				}
				//8、重启设备、
				await AdbHelper.Reboot();
				UpdateProgressValue = 100;
				if (appIsOk)
				{
					SetUpdateMessage(Const.P0026);
					return;
				}
				SetUpdateMessage(Const.P0059);
				return;
			}
			catch (Exception e)
			{
				// Only the exception message is logged, and the user sees the generic P0027 text.
				Log.Error(e.Message);
				SetUpdateMessage(Const.P0027);
			}
			finally
			{
				ShowUpdateConfirm = true;
			}
		}

		/// <summary>
		/// 完成更新，离开页面
		/// </summary>
		[RelayCommand]
		private void UpdateFirmwareComplete()
		{
			IsUpdateing = false;
		}

		/// <summary>
		/// For each file from 1.bmp to 14.bmp in the given folder, a file that the device query
		/// does not report as present is pushed from the local firmware cache. If it is missing
		/// locally, it is first downloaded through OssHelper. Files the device already has are
		/// skipped.
		/// </summary>
		private async Task UpdatePICToDevice(string parentDir)
		{
			//是够存在，1-14.bmp文件
			string fullParentDir = Path.Combine(StaticData.FirmwareDir, "PIC", parentDir);
			StaticData.CreateDir(fullParentDir);
			for (int i = 1; i < 15; i++)
			{
				var bmpName = $"{i}.bmp";
				string deviceBmpPath = "PIC/" + parentDir + "/" + bmpName;
				string localBmpPath = Path.Combine(fullParentDir, bmpName);
				var bmpFileIsOK = true;
				var fileExistsResult = await AdbHelper.Query(deviceBmpPath);
				if (fileExistsResult.Code != CmdErrCode.Succeed)
				{
					if (!File.Exists(localBmpPath))
					{
						// A failed download skips this file silently, and the loop goes on with
						// the next index.
						bmpFileIsOK = OssHelper.DownloadOSSFileProgress(localBmpPath, "firmware/PIC/" + parentDir + "/" + bmpName, null);
					}

					if (bmpFileIsOK)
					{
						await AdbHelper.Push(localBmpPath, deviceBmpPath);
					}
				}
			}
		}

		/// <summary>
		/// Stores the status for later refreshes; a status not listed below leaves FWStatusMessage
		/// unchanged.
		/// </summary>
		private void UpdateStatus(DeviceStatusEnum status)
		{
			DeviceStatus = status;
			switch (status)
			{
				//设备未连接
				case DeviceStatusEnum.UnConnect:
					FWStatusMessage = Global.GetLanguageValue(Const.P0002);
					break;
				//缓存中
				case DeviceStatusEnum.Reading:
					FWStatusMessage = Global.GetLanguageValue(Const.P0055);
					break;
				//读取成功
				case DeviceStatusEnum.ReadOK:
					// The versions are compared again on every call, so a refresh after a change
					// gives a current result.
					FWStatusMessage = Global.Instance.CheckVersionIsSame() ? Global.GetLanguageValue(Const.P0004) : Global.GetLanguageValue(Const.P0003);
					break;
				//读取失败
				case DeviceStatusEnum.ReadNG:
					FWStatusMessage = Global.GetLanguageValue(Const.P0057);
					break;
			}
		}

		/// <summary>
		/// An empty key clears the text instead of asking Global for a translation.
		/// </summary>
		private void SetUpdateMessage(string code)
		{
			CurrentMessageKey = code;
			UpdateMessage = string.IsNullOrEmpty(CurrentMessageKey) ? "" : Global.GetLanguageValue(CurrentMessageKey);
		}
	}
}
