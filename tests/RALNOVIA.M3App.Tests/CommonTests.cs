/*
 * Tests how StaticData.ReadM3Config parses lines, the round trip of Global.ReadINI and WriteINI on
 * one sys.ini, and that the main view model's language command changes, saves and announces the
 * language. The INI tests delete the file before and after, because they share it through the
 * Global singleton.
 */
using RALNOVIA.M3App.Common;
using RALNOVIA.M3App.ViewModels;

namespace RALNOVIA.M3App.Tests;

public class CommonTests
{
    /// <summary>
    /// This is the file Global reads and writes, as the line-by-line assertions on its contents
    /// show.
    /// </summary>
    private static readonly string IniPath = Path.Combine(AppContext.BaseDirectory, "sys.ini");

    [Fact]
    public void ReadM3ConfigKeepsKeyValueLinesAndGathersRepeatedKeys()
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, new[]
        {
            "# comment=1", "info=skipped", "", " ConfigVersion = 2.1 ", "no separator",
            "a=b=c", "File=1.bmp", "File=2.bmp",
        });

        var config = StaticData.ReadM3Config(path);
        File.Delete(path);

        // Only ConfigVersion and File survive as keys; the comment, the info line, the blank line,
        // the line without a separator and the "a=b=c" line give no key. Surrounding spaces are
        // trimmed.
        Assert.Equal(new[] { "ConfigVersion", "File" }, config.Keys);
        Assert.Equal(new[] { "2.1" }, config["ConfigVersion"]);
        // Repeated keys are gathered into one list in file order.
        Assert.Equal(new[] { "1.bmp", "2.bmp" }, config["File"]);
        // The file was deleted above, so this shows that a missing path reads as an empty result
        // instead of throwing.
        Assert.Empty(StaticData.ReadM3Config(path));
    }

    [Fact]
    public void WriteINIAddsOrReplacesKeysThatReadINIReads()
    {
        File.Delete(IniPath);
        // With no file present, a read gives an empty string.
        Assert.Equal("", Global.Instance.ReadINI("Language"));

        Global.Instance.WriteINI("Language", "Chinese");
        Global.Instance.WriteINI("Other", "1");
        Global.Instance.WriteINI("Language", "Enghish");

        Assert.Equal("Enghish", Global.Instance.ReadINI("Language"));
        Assert.Equal("1", Global.Instance.ReadINI("Other"));
        Assert.Equal("", Global.Instance.ReadINI("Missing"));
        // The first write creates the [default] section, and later writes to the same key replace
        // its line in place.
        Assert.Equal(new[] { "[default]", "Language=Enghish", "Other=1" }, File.ReadAllLines(IniPath));

        // 其他节中的同名键不算
        File.WriteAllLines(IniPath, new[] { "[other]", "Language=Chinese", "[default]", "Theme=dark" });
        Assert.Equal("", Global.Instance.ReadINI("Language"));
        Global.Instance.WriteINI("Language", "Enghish");
        // In INIHelper.FindKey, the [other] section does not match, so its Language line is
        // skipped. In [default], Theme sets the section end to 4, and the new key is inserted at
        // index 4, which is the end of the file.
        Assert.Equal(new[] { "[other]", "Language=Chinese", "[default]", "Theme=dark", "Language=Enghish" }, File.ReadAllLines(IniPath));
        File.Delete(IniPath);
    }

    [Fact]
    public void ChangeLanguageSavesTheLanguageAndAnnouncesTheChange()
    {
        File.Delete(IniPath);
        var viewModel = new MainViewModel();
        var changedTo = new List<Language>();
        var announced = 0;
        // The handlers are kept in variables so that exactly these delegates can be removed from
        // the shared singleton before the asserts run.
        Action<Language> onChange = changedTo.Add;
        Action onChanged = () => announced++;
        Global.Instance.LanService.OnChange += onChange;
        Global.Instance.LanService.OnChangedEvent += onChanged;

        viewModel.ChangeLanguageCommand.Execute(Language.Enghish);

        Global.Instance.LanService.OnChange -= onChange;
        Global.Instance.LanService.OnChangedEvent -= onChanged;
        // The command raises OnChange once and the changed event once.
        Assert.Equal(new[] { Language.Enghish }, changedTo);
        Assert.Equal(1, announced);
        Assert.Equal("Enghish", Global.Instance.ReadINI("Language"));
        File.Delete(IniPath);
    }
}
