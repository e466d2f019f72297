/*
 * Drives OTAUpgradeViewModel's refresh, ignore and select commands against a TestBucket folder and
 * checks what ends up under StaticData.FirmwareOTADir. Each test starts from empty firmware and
 * temp folders, then seeds remote objects with bucket.Put and local files with Write. One test
 * covers a successful sync; the others cover the check-error path for a missing config, a missing
 * named file and an entry that climbs out of its version folder. After each failure,
 * FilesOutsideOTA and the absence of a local OTA.config show that nothing was left behind.
 */
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Tests;

public class OTAUpgradeViewModelTests
{
    private static readonly string OTADir = StaticData.FirmwareOTADir;

    public OTAUpgradeViewModelTests()
    {
        TestSupport.AnswerKeys();
        // xUnit builds a new instance for each test, so clearing both folders here gives every
        // test an empty start.
        StaticData.DeleteDir(StaticData.FirmwareDir);
        StaticData.DeleteDir(StaticData.TempDir);
    }

    private static void Write(string path, string text)
    {
        // Missing parent folders are created first, because WriteAllText fails when the folder
        // does not exist.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Firmware 下 OTA 文件夹以外的文件
    /// </summary>
    private static IEnumerable<string> FilesOutsideOTA() => Directory.Exists(StaticData.FirmwareDir)
        ? Directory.GetFiles(StaticData.FirmwareDir, "*", SearchOption.AllDirectories).Where(f => !f.StartsWith(OTADir + Path.DirectorySeparatorChar))
        : Enumerable.Empty<string>();

    // 登录要代理商密码，测试从登录后执行的刷新开始
    [Fact]
    public async Task RefreshSyncsTheImagesNamedByTheNewConfigAndListsTheVersions()
    {
        using var bucket = new TestBucket();
        // The new config names two versions and the local one below names only V1.0, so the
        // refresh must replace the config, fetch both versions and drop V1.0.
        var config = "# OTA\nConfigVer=2\nV1.1=boot.img,UpdateLog.txt\nV1.2=loader.bin,UpdateLog.txt\n";
        bucket.Put("firmware/OTA/OTA.config", config);
        bucket.Put("firmware/OTA/V1.1/boot.img", "boot 1.1");
        bucket.Put("firmware/OTA/V1.1/UpdateLog.txt", "log 1.1");
        bucket.Put("firmware/OTA/V1.2/loader.bin", "loader 1.2");
        bucket.Put("firmware/OTA/V1.2/UpdateLog.txt", "log 1.2");
        Write(Path.Combine(OTADir, "OTA.config"), "ConfigVer=1\nV1.0=boot.img\n");
        Write(Path.Combine(OTADir, "V1.0", "boot.img"), "old version");
        // old.img sits in a version that stays, but the new config does not name it, so the
        // refresh must remove it as well.
        Write(Path.Combine(OTADir, "V1.1", "old.img"), "no longer named");
        var viewModel = new OTAUpgradeViewModel();

        await viewModel.RefreshCommand.ExecuteAsync(null);

        Assert.False(viewModel.IsCheckFileError);
        Assert.True(viewModel.IsOpenUpgrade);
        Assert.Equal(config, File.ReadAllText(Path.Combine(OTADir, "OTA.config")));
        Assert.Equal("boot 1.1", File.ReadAllText(Path.Combine(OTADir, "V1.1", "boot.img")));
        Assert.Equal("loader 1.2", File.ReadAllText(Path.Combine(OTADir, "V1.2", "loader.bin")));
        Assert.False(Directory.Exists(Path.Combine(OTADir, "V1.0")));
        Assert.False(File.Exists(Path.Combine(OTADir, "V1.1", "old.img")));
        Assert.Equal(new[] { "V1.1", "V1.2" }, viewModel.FileList.Select(f => f.Name).Order());
        var first = viewModel.FileList[0];
        Assert.True(first.IsSelected);
        Assert.Equal(first.Name, viewModel.UpdateVer);
        // The log shown comes from the selected version's UpdateLog.txt: for V1.1 it is "log 1.1".
        Assert.Equal("log " + first.Name[1..], viewModel.UpdateLog);

        // Running the command with a null item clears the version and the log.
        await viewModel.SelectFileItemCommand.ExecuteAsync(null);

        Assert.Equal("", viewModel.UpdateVer);
        Assert.Equal("", viewModel.UpdateLog);
    }

    [Fact]
    public async Task AMissingObjectEndsInACheckErrorAndIgnoreListsWhatIsThere()
    {
        using var bucket = new TestBucket();
        var viewModel = new OTAUpgradeViewModel();

        // 没有 OTA.config，也还没有 OTA 文件夹
        await viewModel.RefreshCommand.ExecuteAsync(null);

        Assert.True(viewModel.IsCheckFileError);
        Assert.True(viewModel.IsOpenCheckFile);
        Assert.StartsWith(Const.P0039, viewModel.CheckFileMessage);

        await viewModel.IgnoreCommand.ExecuteAsync(null);

        Assert.False(viewModel.IsOpenCheckFile);
        Assert.True(viewModel.IsOpenUpgrade);
        Assert.Empty(viewModel.FileList);
        Write(Path.Combine(OTADir, "V1.0", "boot.img"), "kept");
        await viewModel.IgnoreCommand.ExecuteAsync(null);
        // Ignore rereads the OTA folder on every call, so the folder written after the first call
        // now shows up.
        Assert.Equal(new[] { "V1.0" }, viewModel.FileList.Select(f => f.Name));

        // OTA.config 指定的文件不存在
        bucket.Put("firmware/OTA/OTA.config", "ConfigVer=2\nV2.0=boot.img\n");
        await viewModel.RefreshCommand.ExecuteAsync(null);

        Assert.True(viewModel.IsCheckFileError);
        // The parts are joined with a full-width comma, and the missing key comes last.
        Assert.Equal($"{Const.P0039}，{Const.P0014}，firmware/OTA/V2.0/boot.img", viewModel.CheckFileMessage);
        Assert.False(File.Exists(Path.Combine(OTADir, "OTA.config")));
        Assert.Empty(FilesOutsideOTA());
    }

    [Fact]
    public async Task AConfigEntryLeadingOutOfItsFolderEndsInACheckError()
    {
        using var bucket = new TestBucket();
        // Seen from firmware/OTA/V2.0, the entry resolves to firmware/evil.txt, which exists in
        // the bucket, so the error must come from the path check and not from a missing object.
        bucket.Put("firmware/OTA/OTA.config", "ConfigVer=2\nV2.0=../../evil.txt\n");
        bucket.Put("firmware/evil.txt", "outside");
        var viewModel = new OTAUpgradeViewModel();

        await viewModel.RefreshCommand.ExecuteAsync(null);

        Assert.True(viewModel.IsCheckFileError);
        // Unlike the missing-file case, this message has no key appended.
        Assert.Equal(Const.P0039, viewModel.CheckFileMessage);
        Assert.Empty(FilesOutsideOTA());
        Assert.False(File.Exists(Path.Combine(OTADir, "OTA.config")));
    }
}
