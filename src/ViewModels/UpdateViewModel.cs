/*
 * Backs the application update dialog. SetInfo supplies the update description, Loaded builds the
 * version texts, title and change log from it, and Update downloads the package and starts an
 * external upgrade program with it. Both Loaded and Update do their work inside Task.Run, setting
 * bound properties from that thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;
using RALNOVIA.M3App.Views;

namespace RALNOVIA.M3App.ViewModels
{
	internal partial class UpdateViewModel : ViewModelBase
	{
		[ObservableProperty]
		private string oldVer;
		[ObservableProperty]
		private string newVer;
		[ObservableProperty]
		private string updateLog;
		[ObservableProperty]
		private string message;

		[ObservableProperty]
		private bool isUpdateing;

		[ObservableProperty]
		private string updateTitle;

		/// <summary>
		/// Set by SetInfo; Loaded does nothing while it is null, so SetInfo must come first.
		/// </summary>
		private UpdateInfo updateInfo;

		private CancellationTokenSource cts;

		public UpdateViewModel()
		{

		}

		public override async Task Loaded()
		{
			if (updateInfo == null)
			{
				return;
			}
			await Task.Run(() =>
			{
				try
				{
					NewVer = "v" + updateInfo.Version;
					Version ver = Assembly.GetExecutingAssembly().GetName().Version;
					if (ver != null)
					{
						OldVer = $"v{ver.Major}.{ver.Minor}.{ver.Build}";
					}

					UpdateTitle = $"{Global.GetLanguageValue(Const.P0003)} {NewVer}, {Global.GetLanguageValue(Const.P002C)}";

					// MinVersion must parse as a Version. A bad value throws and is only logged,
					// and the title set above stays without the suffix.
					Version upgradeVersion = new Version(updateInfo.MinVersion);
					if (Assembly.GetExecutingAssembly().GetName().Version < upgradeVersion)
					{
						UpdateTitle += "[" + Global.GetLanguageValue(Const.P002D) + "]";
					}

					if (string.IsNullOrEmpty(updateInfo.ChangeLog))
					{
						return;
					}

					// The change log is fetched to a temp file and then read whole into UpdateLog;
					// a failed download leaves UpdateLog as it was.
					var filePath = Path.Combine(StaticData.TempClientDir, "ChangeLog.txt");
					var fileIsOk = OssHelper.DownloadOSSFileProgress(filePath, updateInfo.ChangeLog, null);

					if (!fileIsOk) return;

					UpdateLog = File.ReadAllText(filePath);
				}
				catch (Exception e)
				{
					Log.Error(e.Message);
				}
			});
		}

		[RelayCommand]
		private async Task Update()
		{
			await Task.Run(async () =>
			{
				try
				{
					IsUpdateing = true;
					var url = updateInfo?.UpdateUrl;
					var fileName = "Update.zip";
					var filePath = Path.Combine(StaticData.TempClientDir, fileName);

					// A leftover package is deleted so that the download starts from nothing.
					if (File.Exists(filePath))
					{
						File.Delete(filePath);
					}

					Message = Global.GetLanguageValue(Const.P002E);
					var result = OssHelper.DownloadOSSFileProgress(filePath, url, (msg) =>
					{
						Message = Global.GetLanguageValue(Const.P0036) + msg;
					});

					if (!result)
					{
						Message = Global.GetLanguageValue(Const.P002F);
						IsUpdateing = false;
						return;
					}

					await Task.Delay(1);
					// The upgrade program gets the package path, the current directory as its
					// target and this process name, each quoted. It is taken from an x64 or x86
					// subfolder chosen by operating system bitness, and IsUpdateing stays true
					// after it starts.
					var updateToDir = Environment.CurrentDirectory;
					var startPros = Process.GetCurrentProcess().ProcessName;
					var args = $"\"{filePath}\" \"{updateToDir}\" \"{startPros}\"";
					var programFilePath = Path.Combine(updateToDir, Environment.Is64BitOperatingSystem ? "x64" : "x86", "OnlineUpgrade.exe");

					Process.Start(new ProcessStartInfo()
					{
						FileName = programFilePath,
						Arguments = args,
						WorkingDirectory = Environment.CurrentDirectory
					});
				}
				catch (Exception e)
				{
					Log.Error(e.Message);
					Message = Global.GetLanguageValue(Const.P002F);
					IsUpdateing = false;
				}
			});
		}

		public void SetInfo(UpdateInfo param)
		{
			this.updateInfo = param;
		}
	}
}
