/*
 * Parses a JSON document, queries it with dotted paths, adds nodes and writes it back, then
 * re-parses the output to check the round trip. Numbers must keep a decimal point under a comma
 * locale. Malformed input must throw FormatException and leave the JSON object empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using ScriptLib;
using Xunit;

public class JsonTests
{
    static JSON Parse(string text)
    {
        var json = new JSON();
        json.Parse(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))));
        return json;
    }

    const string Document = "{ \"title\": \"Map \\\"one\\\"\\n\\u0041\", \"count\": 3, \"scale\": -1.5e2,\n"
        + " \"flags\": [true, false, null], \"places\": { \"keep\": { \"id\": 7 } } }";

    [Fact]
    public void ParsesFindsCreatesAndWritesBack()
    {
        var json = Parse(Document);
        var root = json.GetRoot();
        Assert.Equal("Map \"one\"\nA", root.Find("title").GetString());
        Assert.Equal(3, root.Find("count").GetValue());
        // -1.5e2 reads as -150.
        Assert.Equal(-150, root.Find("scale").GetValue());
        var flags = root.Find("flags");
        Assert.True(flags.IsArray());
        Assert.Equal(3, flags.GetArrayLength());
        Assert.True(flags.Get(0).GetBool());
        Assert.False(flags.Get(1).GetBool());
        // A null element reads as false.
        Assert.False(flags.Get(2).GetBool());
        Assert.Equal(7, root.Find("places.keep.id").GetValue());
        // A path through a missing key yields null, not an exception.
        Assert.Null(root.Find("places.missing.id"));

        // Create builds the missing intermediate "added" object without disturbing the sibling
        // "keep".
        root.Create("places.added.name").SetString("tower");
        Assert.Equal(7, root.Find("places.keep.id").GetValue());

        var written = new StringWriter();
        json.Write(written);
        var again = Parse(written.ToString()).GetRoot();
        Assert.Equal("Map \"one\"\nA", again.Find("title").GetString());
        Assert.Equal(-150, again.Find("scale").GetValue());
        Assert.Equal(3, again.Find("flags").GetArrayLength());
        Assert.Equal("tower", again.Find("places.added.name").GetString());
        Assert.Equal(7, again.Find("places.keep.id").GetValue());
    }

    [Fact]
    public void NumbersKeepTheirPointUnderADecimalCommaLocale()
    {
        var before = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        // Under a culture-sensitive format, 0.25 would be written as "0,25". The asserts below
        // check that both parse and write keep the point.
        CultureInfo.CurrentCulture = comma;
        try
        {
            var json = Parse("{ \"volume\": 0.25 }");
            Assert.Equal(0.25, json.GetRoot().Find("volume").GetValue());
            var written = new StringWriter();
            json.Write(written);
            Assert.Equal(0.25, Parse(written.ToString()).GetRoot().Find("volume").GetValue());
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Theory]
    [InlineData("{ \"a\": 1 ")]
    [InlineData("[1, 2")]
    [InlineData("{ \"a\" 1 }")]
    [InlineData("\"open")]
    [InlineData("{ \"a\": \"\\uZZZZ\" }")]
    [InlineData("[1 2]")]
    public void MalformedDocumentThrowsAndLeavesNoRoot(string text)
    {
        var json = new JSON();
        Assert.Throws<FormatException>(() => json.Parse(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)))));
        // A failed parse leaves no root, so Write produces nothing.
        Assert.Null(json.GetRoot());
        var written = new StringWriter();
        json.Write(written);
        Assert.Equal("", written.ToString());
    }
}
