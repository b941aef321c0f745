using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Root of the keyboard JSON; sizes and paddings are in the layout's own units.
/// </summary>
public class KeyboardDefinitions
{
    public KeyboardGroups keyboardGroups { get; set; }
    public float keyWidth { get; set; }
    public float rowWidth { get; set; }
    public float keyPadding { get; set; }
    public float keyGroupsPadding { get; set; }
    public int keyHaptic { get; set; }
    public bool autoRemapKeysForNonQwertyLayouts { get; set; }
}

public class KeyboardGroups
{
    public KeyLayout mainGroup { get; set; }
    public KeyLayout navigationGroup { get; set; }
    public KeyLayout minimalNavigationGroup { get; set; }
    public KeyLayout numpadGroup { get; set; }
}

public class KeyLayout
{
    [JsonConverter(typeof(LayoutConverter<KeyboardKeyDef>))]
    public List<List<KeyboardKeyDef>> rows { get; set; }
    [JsonConverter(typeof(LayoutConverter<KeyboardKeyDef>))]
    public List<List<KeyboardKeyDef>> ansiRows { get; set; }
    [JsonConverter(typeof(LayoutConverter<KeyboardKeyDef>))]
    public List<List<KeyboardKeyDef>> isoRows { get; set; }
    [JsonConverter(typeof(LayoutConverter<KeyboardKeyDef>))]
    public List<List<KeyboardKeyDef>> jisRows { get; set; }
}

/// <summary>
/// Field defaults apply to any key whose JSON omits that property, so a bare keycode gives a 1x1
/// light key with standard audio.
/// </summary>
public class KeyboardKeyDef
{
    public float width = 1f;
    public float height = 1f;
    public string color = "light";
    public string highlightColor = "default";
    public string audio = "standard";
    public string keycode;
    public List<string> keycodes;
    public string icon = "";
    public float iconSize = 34f;
    public string label = "";
    public string secondaryLabel = "";
    public float fontSize = 38;
    public bool stretch = false;
    public bool respectCapsLock = false;
    public bool spacer = false;
    public bool sticky = false;
    public bool toggle = false;
    public bool useVirtualKeyCode = false;
    public bool isDoubleTappable = false;
}


/// <summary>
/// CanConvert only matters when registered globally; via the attribute it is applied to
/// List&lt;List&lt;T&gt;&gt; properties regardless.
/// </summary>
internal class LayoutConverter<T> : JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        return objectType == typeof(List<T>);
    }

    /// <summary>
    /// A layout group may be written in JSON either as an array of rows or as a single row (an
    /// array of keys); both read back as a list of rows, and null as no rows.
    /// </summary>
    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        var token = Newtonsoft.Json.Linq.JToken.Load(reader);
        if (token.Type == Newtonsoft.Json.Linq.JTokenType.Null)
            return null;
        // An array of rows is read as rows of keys; an array whose items are keys is wrapped as a
        // one-row layout, so a single row needs no outer brackets.
        if (token.Type == Newtonsoft.Json.Linq.JTokenType.Array && token.First?.Type != Newtonsoft.Json.Linq.JTokenType.Object)
            return token.ToObject<List<List<T>>>();
        return new List<List<T>>() { token.ToObject<List<T>>() };
    }

    /// <summary>
    /// Read-only converter: serialization never calls WriteJson because CanWrite is false.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new System.NotSupportedException();
    }
}
