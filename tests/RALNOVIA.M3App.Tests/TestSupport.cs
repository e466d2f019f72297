/*
 * Gives tests a bucket in a fresh temp folder, which OssHelper reads through its static Endpoint
 * and BucketName. It also gives a one-time hook on LanService that answers lookups for the tests.
 */
using System.Text;
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.Helpers;

// 测试共用 Global 和程序目录，不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALNOVIA.M3App.Tests;

/// <summary>
/// 对象存储替代品的存储空间：临时文件夹下的 bucket 文件夹，OssHelper 指向它
/// </summary>
internal sealed class TestBucket : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("m3-oss-").FullName;

    public TestBucket()
    {
        // Root is set by its initializer before this body runs, and keys then map to
        // Root/bucket/key.
        OssHelper.Endpoint = Root;
        OssHelper.BucketName = "bucket";
    }

    public void Put(string key, string text) => Put(key, Encoding.UTF8.GetBytes(text));

    public void Put(string key, byte[] data)
    {
        var path = Path.Combine(Root, "bucket", key);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    /// <summary>
    /// Deletes the whole root, including any download targets that tests placed under it.
    /// </summary>
    public void Dispose() => Directory.Delete(Root, true);
}

internal static class TestSupport
{
    private static bool keysAnswered;

    /// <summary>
    /// 让 LanService.OnGetValue 以键本身作答
    /// </summary>
    public static void AnswerKeys()
    {
        // The flag keeps the handler from being added again each time a test class is constructed.
        if (keysAnswered) return;
        Global.Instance.LanService.OnGetValue += key => key;
        keysAnswered = true;
    }
}
