/*
 * Tests that open INI text from temp files through INIparser and check parsing, reading and
 * writing keys by section and key instance, section lookup, and a dump that reopens with the same
 * contents.
 */
using System.IO;
using INIWrap;
using Xunit;

public class INIparserTests {
    // Sections "", a, b, a; the first a repeats key k.
    private const string Sample = "; note\n# note\n top = 0 \n[a]\nk = 1\nk=2\nx=y=z\n[b]\nk=3\n[a]\nk=4\n";

    // Writes the text to a new temp file and opens it.
    private static INIparser Open(string text, out string path) {
        path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return new INIparser(path);
    }

    [Fact]
    public void OpenParsesSectionsKeysAndComments() {
        INIparser ini = Open(Sample, out _);
        Assert.Equal(4, ini.Count);
        Assert.Equal(0, Open("", out _).Count);
        Assert.Equal("0", ini.key("top", 0, "", 0, ""));
        // Only the first '=' splits a line, so x=y=z keeps "y=z" as its value.
        Assert.Equal("y=z", ini.key("x", 0, "a", 0, ""));
        Assert.Equal("", ini.key("; note", 0, "", 0, ""));
        Assert.ThrowsAny<IOException>(() => new INIparser(Path.Combine(Path.GetTempPath(), "absent.ini")));
    }

    [Fact]
    public void KeyReadsEachForm() {
        INIparser ini = Open(Sample, out _);
        Assert.Equal("1", ini.key("k", 0, "a", 0, ""));
        Assert.Equal("4", ini.key("k", 0, "a", 2, ""));
        // Instance 2 is the second k in the first a, counting from 1; instance 0 is expected to
        // read like 1.
        Assert.Equal("2", ini.key("k", 2, "a", 0, ""));
        Assert.Equal("4", ini.key("k", 1, "a", 2, ""));
        Assert.Equal("", ini.key("k", 2, "a", 2, ""));
        Assert.Equal("", ini.key("k", 0, "a", 3, ""));
        Assert.Equal("", ini.key("k", 0, "c", 0, ""));
        Assert.Equal("", ini.key("k", -1, "a", 0, ""));
        Assert.Equal("", ini.key("k", 0, "a", -1, ""));
    }

    [Fact]
    public void KeyWritesEachForm() {
        INIparser ini = Open(Sample, out _);
        ini.key("k", 0, "a", 0, "w1");
        ini.key("k", 0, "a", 2, "w2");
        ini.key("k", 2, "a", 0, "w3");
        // The second a holds one k, so Pin finds no second instance and setkey appends k=w4 there.
        ini.key("k", 2, "a", 2, "w4");
        Assert.Equal("w1", ini.key("k", 1, "a", 1, ""));
        Assert.Equal("w2", ini.key("k", 1, "a", 2, ""));
        Assert.Equal("w3", ini.key("k", 2, "a", 1, ""));
        Assert.Equal("w4", ini.key("k", 2, "a", 2, ""));
        Assert.Equal(4, ini.Count);
        // Section c is absent, so setkey adds it through Add, raising Count to 5.
        ini.key("n", 0, "c", 0, "v");
        Assert.Equal("v", ini.key("n", 0, "c", 0, ""));
        Assert.Equal(5, ini.Count);
    }

    [Fact]
    public void DumpWritesAFileThatOpensTheSame() {
        INIparser ini = Open(Sample, out string path);
        ini.key("k", 0, "b", 0, "changed");
        // The section named "" is written as "[]", which parses back to the name "", keeping four
        // sections.
        ini.Dump(path);
        INIparser again = new INIparser(path);
        Assert.Equal(4, again.Count);
        Assert.Equal("0", again.key("top", 0, "", 0, ""));
        Assert.Equal("2", again.key("k", 2, "a", 0, ""));
        Assert.Equal("changed", again.key("k", 0, "b", 0, ""));
        Assert.Equal("4", again.key("k", 0, "a", 2, ""));
    }

    [Fact]
    public void SectionsAreNumberedFoundAndNamed() {
        INIparser ini = Open(Sample, out _);
        Assert.Equal(2, ini.SectionNum("a"));
        Assert.Equal(0, ini.SectionNum("c"));
        // Positions are 0-based over "", a, b, a, so the second a is at 3.
        Assert.Equal(3, ini.SectionPin("a", 2));
        Assert.Equal(-1, ini.SectionPin("a", 3));
        Assert.Equal("b", ini.SecString(2));
        // privsec returns null for 4 and -1, which lie outside 0..3; the tests expect "".
        Assert.Equal("", ini.SecString(4));
        Assert.Equal("", ini.SecString(-1));
    }
}
