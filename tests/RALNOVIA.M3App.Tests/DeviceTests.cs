/*
 * Integration tests that drive AdbHelper, BurnerTool, Global and the view models against the
 * device folder beside the test binaries. The adb and burner tools used here read and write that
 * folder. Each test starts with the folder deleted and gets its own temp directory, which Dispose
 * removes. The last test plugs the device in by creating device/usb, then waits for the view
 * models to react through their event handlers.
 */
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Tests;

/// <summary>
/// 通过 adb 与烧录工具的替代品读写 device 文件夹中的设备
/// </summary>
public class DeviceTests : IDisposable
{
    private static readonly string Device = Path.Combine(AppContext.BaseDirectory, "device");
    /// <summary>
    /// The query result below shows that remote paths are relative to /storage/emulated/0/M3 on the
    /// device, which is this folder.
    /// </summary>
    private static readonly string M3Dir = Path.Combine(Device, "storage", "emulated", "0", "M3");
    private readonly string temp = Directory.CreateTempSubdirectory("m3-device-").FullName;

    public DeviceTests()
    {
        TestSupport.AnswerKeys();
        // Deleting the whole folder also removes device/usb, so every test starts with the device
        // unplugged and empty.
        StaticData.DeleteDir(Device);
    }

    public void Dispose() => Directory.Delete(temp, true);

    private string TempFile(string name, string text)
    {
        var path = Path.Combine(temp, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task AdbPushesQueriesPullsBackAndDeletesAPathWithASpaceAndAnApostrophe()
    {
        // The space and the apostrophe check that the remote path survives being passed to adb as
        // one argument.
        const string remote = "log/it's a file.txt";
        var local = TempFile("it's local.txt", "data");

        Assert.Equal(CmdErrCode.Succeed, (await AdbHelper.Push(local, remote)).Code);
        var query = await AdbHelper.Query(remote);
        Assert.Equal(CmdErrCode.Succeed, query.Code);
        // Query returns the full device path followed by CRLF.
        Assert.Equal("/storage/emulated/0/M3/" + remote + "\r\n", query.Data);
        var back = Path.Combine(temp, "back.txt");
        Assert.Equal(CmdErrCode.Succeed, (await AdbHelper.Pull(back, remote)).Code);
        Assert.Equal("data", File.ReadAllText(back));

        Assert.Equal(CmdErrCode.Succeed, (await AdbHelper.Delete(remote)).Code);
        Assert.False(File.Exists(Path.Combine(M3Dir, "log", "it's a file.txt")));
        // Once the file is deleted, Query fails.
        Assert.Equal(CmdErrCode.Failed, (await AdbHelper.Query(remote)).Code);

        Assert.Equal(CmdErrCode.Succeed, (await AdbHelper.Install(TempFile("1.2.3.apk", "apk"))).Code);
        // The reported versionName matches the name of the installed apk, 1.2.3.
        Assert.Equal("    versionName=1.2.3\r\n", (await AdbHelper.QueryVersion()).Data);
    }

    [Fact]
    public async Task BurnerToolListsTheDeviceInLoaderModeAndWritesWhatItNames()
    {
        // The listing contains (0) before RebootLoader, (1) after it, and (0) again after
        // ResetDevice.
        Assert.Contains("(0)", (await BurnerTool.QueryDevice()).Data);
        Assert.Equal(CmdErrCode.Succeed, (await AdbHelper.RebootLoader()).Code);
        Assert.Contains("(1)", (await BurnerTool.QueryDevice()).Data);

        Assert.Equal(CmdErrCode.Succeed, (await BurnerTool.WriteLoader(TempFile("MiniLoader.bin", "loader"))).Code);
        Assert.Equal(CmdErrCode.Succeed, (await BurnerTool.WriteImg("boot", TempFile("boot.img", "boot"))).Code);
        // WriteLoader writes into partition/loader, and WriteImg writes into the partition it is
        // given.
        Assert.Equal("loader", File.ReadAllText(Path.Combine(Device, "partition", "loader")));
        Assert.Equal("boot", File.ReadAllText(Path.Combine(Device, "partition", "boot")));
        // An image file that does not exist gives Failed.
        Assert.Equal(CmdErrCode.Failed, (await BurnerTool.WriteImg("system", Path.Combine(temp, "none.img"))).Code);

        await BurnerTool.ResetDevice();
        Assert.Contains("(0)", (await BurnerTool.QueryDevice()).Data);
    }

    [Fact]
    public async Task ReadDeviceInfoReadsTheVersionsThatUpdateFileViewModelCompares()
    {
        // Global.ReadLocalConfigFile 按 Windows 的写法以反斜杠连接 M3.config
        var localConfig = StaticData.FirmwareDir + "\\M3.config";
        // The local config sets firmware 2.0 and app version 1.10.0.
        File.WriteAllText(localConfig, "ConfigVersion=2.0\nAppVersion=1.10.0\n");
        Assert.True(Global.Instance.ReadLocalConfigFile());
        var viewModel = new UpdateFileViewModel();
        // P0002 is the status before any device read.
        Assert.Equal(Const.P0002, viewModel.FWStatusMessage);
        var statuses = new List<DeviceStatusEnum>();
        Action<DeviceStatusEnum> onStatus = statuses.Add;
        Global.Instance.DeviceStatusChanged += onStatus;
        // The device software version is 1.9.0 against a local 1.10.0. These values are chosen so
        // that an ordinal string comparison and a numeric comparison disagree, and the assertion
        // below expects true.
        await AdbHelper.Install(TempFile("1.9.0.apk", "apk"));
        Directory.CreateDirectory(M3Dir);
        var deviceConfig = Path.Combine(M3Dir, "M3.config");

        // The comment line in the device config is skipped, and the firmware version read is 2.0.
        File.WriteAllText(deviceConfig, "# device\nConfigVersion=2.0\n");
        Assert.True(await Global.Instance.ReadDeviceInfo());
        // A successful read raises Reading and then ReadOK.
        Assert.Equal(new[] { DeviceStatusEnum.Reading, DeviceStatusEnum.ReadOK }, statuses);
        Assert.Equal("1.9.0", Global.Instance.DeviceSoftwareVersion);
        Assert.Equal("2.0", Global.Instance.DeviceFirmwareVersion);
        // Equal firmware, 2.0 on both sides, gives P0004.
        Assert.Equal(Const.P0004, viewModel.FWStatusMessage);
        Assert.True(Global.Instance.CheckSoftwareVersionIsUpdate());

        File.WriteAllText(deviceConfig, "ConfigVersion=2.1\n");
        Assert.True(await Global.Instance.ReadDeviceInfo());
        // Device firmware 2.1 against local 2.0 gives P0003.
        Assert.Equal(Const.P0003, viewModel.FWStatusMessage);

        File.Delete(deviceConfig);
        // Without a device config the read fails, the status ends at ReadNG, the firmware version
        // is cleared to an empty string, and the message becomes P0057.
        Assert.False(await Global.Instance.ReadDeviceInfo());
        // The handler is removed from the singleton so that later tests do not keep adding
        // statuses to this list.
        Global.Instance.DeviceStatusChanged -= onStatus;
        File.Delete(localConfig);
        Assert.Equal(DeviceStatusEnum.ReadNG, statuses[^1]);
        Assert.Equal("", Global.Instance.DeviceFirmwareVersion);
        Assert.Equal(Const.P0057, viewModel.FWStatusMessage);
    }

    [Fact]
    public async Task PluggingTheDeviceInReadsItsVersionsAndPullingItOutShowsItUnconnected()
    {
        var localConfig = StaticData.FirmwareDir + "\\M3.config";
        File.WriteAllText(localConfig, "ConfigVersion=3.0\n");
        Assert.True(Global.Instance.ReadLocalConfigFile());
        await AdbHelper.Install(TempFile("1.2.3.apk", "apk"));
        Directory.CreateDirectory(M3Dir);
        File.WriteAllText(Path.Combine(M3Dir, "M3.config"), "ConfigVersion=3.0\n");
        var main = new MainViewModel();
        var update = new UpdateFileViewModel();
        // Creating this file inside the device folder plugs the device in, and deleting it pulls
        // the device out.
        var usb = Path.Combine(Device, "usb");
        try
        {
            File.WriteAllText(usb, "");
            // The test polls because the plug is noticed on a timer, not at once. On failure, the
            // current status message is shown.
            Assert.True(await Eventually(() => update.FWStatusMessage == Const.P0004), update.FWStatusMessage);
            Assert.True(update.UsbIsConnected);
            Assert.Equal("1.2.3", main.SoftwareVersion);
            Assert.Equal("3.0", main.FirmwareVersion);

            File.Delete(usb);
            Assert.True(await Eventually(() => !update.UsbIsConnected), "still connected");
            // After unplugging, the status returns to P0002.
            Assert.Equal(Const.P0002, update.FWStatusMessage);
        }
        finally
        {
            // Cleanup runs in finally so that a failed assert does not leave the device plugged in
            // for the next test.
            File.Delete(usb);
            File.Delete(localConfig);
        }
    }

    /// <summary>
    /// 至多等待 15 秒，直到条件成立
    /// </summary>
    private static async Task<bool> Eventually(Func<bool> condition)
    {
        // Checks up to 150 times, 100 ms apart, then makes one last check after about 15 seconds.
        for (var waited = 0; waited < 15000; waited += 100)
        {
            if (condition()) return true;
            await Task.Delay(100);
        }
        return condition();
    }
}
