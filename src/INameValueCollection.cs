using System.Collections.Generic;

/// <summary>
/// A named config node: its attribute values by name, each with a default for when the attribute
/// is missing, and its child nodes.
/// </summary>
public interface INameValueCollection
{
    string Name { get; }

    string GetString(string name, string defaultValue);

    int GetInt(string name, int defaultValue);

    float GetFloat(string name, float defaultValue);

    bool GetBool(string name, bool defaultValue);

    List<INameValueCollection> GetChilds();
}
