/*
 * Tests OssHelper's download and listing calls against a TestBucket folder, which points
 * OssHelper.Endpoint and BucketName at local files. The tests check file contents, the progress
 * strings passed to the callback, the result for a missing object, and that folder downloads and
 * listings stay within the exact prefix.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using RALNOVIA.M3App.Helpers;

namespace RALNOVIA.M3App.Tests;

public class OssHelperTests
{
    [Fact]
    public void DownloadsAFileReportingProgressFromZeroToHundred()
    {
        using var bucket = new TestBucket();
        var data = new byte[3 * 1024 * 1024 + 5];
        // A fixed seed makes the data the same on every run.
        new Random(1).NextBytes(data);
        bucket.Put("firmware/a.img", data);
        var target = Path.Combine(bucket.Root, "out", "a.img");
        var progress = new List<string>();

        Assert.True(OssHelper.DownloadOSSFileProgress(target, "firmware/a.img", progress.Add));

        Assert.Equal(data, File.ReadAllBytes(target));
        // The expected steps fit one report per MiB with the percentage cut down. With 5 bytes
        // over 3 MiB, the third step is 99.99% and shows as 99%, so 100% appears only at the end.
        Assert.Equal(new[] { "0%", "33%", "66%", "99%", "100%" }, progress);
    }

    [Fact]
    public void AMissingObjectGivesFalse()
    {
        using var bucket = new TestBucket();
        var target = Path.Combine(bucket.Root, "out", "none.img");

        Assert.False(OssHelper.DownloadOSSFileProgress(target, "firmware/none.img"));
        Assert.False(File.Exists(target));
    }

    [Fact]
    public void DownloadsAFolderReportingProgressPerFile()
    {
        using var bucket = new TestBucket();
        foreach (var name in new[] { "a.txt", "b.txt", "c.txt" }) bucket.Put("pic/" + name, name);
        // picture.txt shares the text pic but not pic/, so it must not be downloaded.
        bucket.Put("picture.txt", "not in the folder");
        var target = Path.Combine(bucket.Root, "out");
        var progress = new List<string>();

        Assert.True(OssHelper.DownloadOSSDir(target, "pic/", progress.Add));

        Assert.Equal(new[] { "0%", "33%", "66%", "100%" }, progress);
        Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Directory.GetFiles(target).Select(Path.GetFileName).Order());
        Assert.Equal("b.txt", File.ReadAllText(Path.Combine(target, "b.txt")));
    }

    [Fact]
    public void GetFileListWalksSubfoldersAndPagesPast100Keys()
    {
        using var bucket = new TestBucket();
        // 120 keys run past a listing page of 100, so the call must follow on to the next page.
        // The fwx/ key below checks the prefix boundary.
        var expected = Enumerable.Range(0, 120).Select(i => $"fw/{i:D3}.img")
            .Concat(new[] { "fw/sub/x.img", "fw/sub/deep/y.img", "fw/z/1.img" }).ToList();
        expected.ForEach(key => bucket.Put(key, key));
        bucket.Put("fwx/other.img", "outside the prefix");
        var list = new List<string>();

        OssHelper.GetFileList(list, new OssClient(OssHelper.Endpoint, "", "", new ClientConfiguration()), "fw/");

        // Both sides are sorted ordinally, so the order of the listing does not matter.
        Assert.Equal(expected.Order(StringComparer.Ordinal), list.Order(StringComparer.Ordinal));
    }
}
