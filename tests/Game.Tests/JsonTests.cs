/*
 * Checks the JSON codec: objects decode to Hashtable, arrays to ArrayList and numbers to double,
 * and encoding then decoding keeps the values. Malformed text gives null, and Settings values
 * survive a save and a fresh read.
 */
using System.Collections;
using Xunit;

public class JsonTests
{
    [Fact]
    public void DecodesNestedValuesAsTheHandlersReadThem()
    {
        var ht = (Hashtable)JSON.JsonDecode("{\"a\": [1, 2.5, -3e2], \"b\": {\"c\": \"x\\\"y\\u0041\\n\"}, \"t\": true, \"n\": null}");

        var a = (ArrayList)ht["a"];
        // Every number comes back as a double, whole or not: 1 gives 1.0 and -3e2 gives -300.0.
        Assert.Equal(new object[] { 1.0, 2.5, -300.0 }, a.ToArray());
        Assert.Equal("x\"yA\n", ((Hashtable)ht["b"])["c"]);
        Assert.Equal(true, ht["t"]);
        // A null member stays as a key with a null value, unlike a missing one.
        Assert.True(ht.ContainsKey("n") && ht["n"] == null);
        Assert.Equal(2.5, ht.TryGet("missing", 2.5f));
    }

    [Fact]
    public void EncodingRoundTripsWhatDecodingGives()
    {
        const string text = "{\"list\":[1,\"two\",false,null],\"obj\":{\"q\":\"a\\\\b\\t\"}}";
        var decoded = JSON.JsonDecode(text);

        var again = (Hashtable)JSON.JsonDecode(JSON.JsonEncode(decoded));

        Assert.Equal(new object[] { 1.0, "two", false, null }, ((ArrayList)again["list"]).ToArray());
        Assert.Equal("a\\b\t", ((Hashtable)again["obj"])["q"]);
    }

    [Theory]
    [InlineData("{\"a\": 1")]
    [InlineData("[1, 2] x")]
    [InlineData("{a: 1}")]
    [InlineData("")]
    public void MalformedTextDecodesToNull(string text)
    {
        Assert.Null(JSON.JsonDecode(text));
    }

    [Fact]
    public void SettingsSurviveASaveAndAFreshRead()
    {
        var settings = new Settings { Language = 1049, SoundValue = 0.25f, AttackNotification = true };
        settings.SaveSettings();

        // A new Settings reads back the saved values with no further call.
        var read = new Settings();

        Assert.Equal(1049, read.Language);
        Assert.Equal(0.25f, read.SoundValue);
        Assert.True(read.AttackNotification);
    }
}
