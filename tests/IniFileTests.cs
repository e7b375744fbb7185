/*
 * Checks IniFile against a real file: a written key reads back, a new section is added, lookups
 * ignore case, a missing key reads as empty, and the untouched leading text survives unchanged.
 */
extern alias OR;
using System.IO;
using OR::OdinRepair.Common;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void WrittenValueReadsBackAndOtherSectionsStayAsTheyWere()
    {
        string dir = Ui.TempDir();
        Ui.Write(dir, "version.xml", "[Other]\r\nKey = kept value\r\n\r\n[ClientVersion]\r\nVersion=1.0.0.1\r\n");
        IniFile ini = new IniFile(dir + "\\version.xml");

        ini.IniWriteValue("ClientVersion", "Version", "1.0.0.2");
        ini.IniWriteValue("ClientUpdate", "Succeeded", "0");

        Assert.Equal("1.0.0.2", ini.IniReadValue("ClientVersion", "Version"));
        Assert.Equal("0", ini.IniReadValue("clientupdate", "succeeded"));
        Assert.Equal("kept value", ini.IniReadValue("Other", "Key"));
        Assert.Equal("", ini.IniReadValue("ClientVersion", "Missing"));
        // Only the head of the file is compared, because the API appends the new ClientUpdate
        // section after it.
        Assert.StartsWith("[Other]\r\nKey = kept value\r\n\r\n[ClientVersion]\r\n", File.ReadAllText(Path.Combine(dir, "version.xml")));
        Directory.Delete(dir, true);
    }
}
