/*
 * Checks two helpers against the file system and fixed strings: FileHelper.CopyDirectory on a
 * nested tree, an existing file and a missing source, and JsonHelper's output and parsing for
 * UpdateInfo and DateTime.
 */
using RALNOVIA.M3App.Helpers;
using RALNOVIA.M3App.Models;

namespace RALNOVIA.M3App.Tests;

public class HelperTests
{
    [Fact]
    public void CopyDirectoryCopiesSubfoldersAndOverwrites()
    {
        var root = Directory.CreateTempSubdirectory("m3-copy-").FullName;
        var source = Path.Combine(root, "src");
        var target = Path.Combine(root, "dst");
        Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "new");
        File.WriteAllText(Path.Combine(source, "sub", "deep", "b.txt"), "b");
        Directory.CreateDirectory(target);
        // The target already holds a.txt with other text, so the later assertion proves existing
        // files are overwritten rather than skipped.
        File.WriteAllText(Path.Combine(target, "a.txt"), "old");

        FileHelper.CopyDirectory(source, target);

        Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "deep", "b.txt")));
        // A missing source must throw before anything is created, which the next line checks by
        // finding no none2 folder.
        Assert.Throws<DirectoryNotFoundException>(() => FileHelper.CopyDirectory(Path.Combine(root, "none"), Path.Combine(root, "none2")));
        Assert.False(Directory.Exists(Path.Combine(root, "none2")));
        Directory.Delete(root, true);
    }

    [Fact]
    public void JsonHelperDropsNullsIgnoresUnknownMembersAndFormatsDates()
    {
        Assert.Equal("", JsonHelper.ToJson<UpdateInfo>(null));
        // Only Version was set: null properties such as UpdateUrl are left out, while the false
        // Mandatory is still written.
        Assert.Equal("{\"Version\":\"2.0.0\",\"Mandatory\":false}", JsonHelper.ToJson(new UpdateInfo { Version = "2.0.0" }));
        Assert.Equal("\"2026-12-18 08:05:09\"", JsonHelper.ToJson(new DateTime(2026, 12, 18, 8, 5, 9)));

        // The extra Unknown array must be skipped rather than make the parse fail.
        var info = JsonHelper.ToObject<UpdateInfo>("{\"Version\":\"2.0.0\",\"Mandatory\":true,\"Unknown\":[1]}");

        Assert.Equal("2.0.0", info.Version);
        Assert.True(info.Mandatory);
        Assert.Null(info.UpdateUrl);
    }
}
