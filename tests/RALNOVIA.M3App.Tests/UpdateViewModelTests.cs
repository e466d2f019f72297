/*
 * Tests UpdateViewModel after SetInfo. LoadedCommand fills the version strings, the title and the
 * change log from the bucket. UpdateCommand downloads the zip named by UpdateUrl into
 * StaticData.TempClientDir and has it unpacked into the current directory.
 */
using System.IO.Compression;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Models;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Tests;

public class UpdateViewModelTests
{
    public UpdateViewModelTests() => TestSupport.AnswerKeys();

    [Fact]
    public async Task LoadedShowsTheVersionsTheTitleAndTheChangeLog()
    {
        using var bucket = new TestBucket();
        bucket.Put("client/ChangeLog.txt", "1. fixes");
        var running = typeof(UpdateViewModel).Assembly.GetName().Version;
        var viewModel = new UpdateViewModel();
        viewModel.SetInfo(new UpdateInfo { Version = "9.0.0", MinVersion = "9.0.0", ChangeLog = "client/ChangeLog.txt" });

        await viewModel.LoadedCommand.ExecuteAsync(null);

        Assert.Equal("v9.0.0", viewModel.NewVer);
        // OldVer uses only the first three parts of the running assembly's version.
        Assert.Equal($"v{running.Major}.{running.Minor}.{running.Build}", viewModel.OldVer);
        // The bracketed part appears because the running version is below MinVersion 9.0.0.
        Assert.Equal($"{Const.P0003} v9.0.0, {Const.P002C}[{Const.P002D}]", viewModel.UpdateTitle);
        Assert.Equal("1. fixes", viewModel.UpdateLog);

        // 运行的版本不低于 MinVersion 时没有标记
        viewModel.SetInfo(new UpdateInfo { Version = "9.0.0", MinVersion = running.ToString() });
        await viewModel.LoadedCommand.ExecuteAsync(null);
        Assert.Equal($"{Const.P0003} v9.0.0, {Const.P002C}", viewModel.UpdateTitle);
    }

    [Fact]
    public async Task UpdateDownloadsTheZipAndTheUpdaterUnpacksItIntoTheCurrentDirectory()
    {
        using var bucket = new TestBucket();
        using (var zip = new MemoryStream())
        {
            // leaveOpen keeps the MemoryStream usable, and the archive is disposed before ToArray
            // so the zip is written completely.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("m3-update-test.txt").Open()))
            {
                writer.Write("new build");
            }
            bucket.Put("client/v9/Update.zip", zip.ToArray());
        }
        var unpacked = Path.Combine(Environment.CurrentDirectory, "m3-update-test.txt");
        // Removing a leftover from an earlier run stops the test from passing on an old file.
        File.Delete(unpacked);
        var viewModel = new UpdateViewModel();
        viewModel.SetInfo(new UpdateInfo { Version = "9.0.0", UpdateUrl = "client/v9/Update.zip" });

        await viewModel.UpdateCommand.ExecuteAsync(null);

        Assert.Equal(Const.P0036 + "100%", viewModel.Message);
        Assert.True(File.Exists(Path.Combine(StaticData.TempClientDir, "Update.zip")));
        // Unpacking finishes after the command returns, so this polls for up to 100 × 100 ms and
        // then waits a little longer for the write to end.
        for (var i = 0; i < 100 && !File.Exists(unpacked); i++) await Task.Delay(100);
        await Task.Delay(200);
        Assert.Equal("new build", File.ReadAllText(unpacked));
        File.Delete(unpacked);
    }
}
