using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// An XML element read as a config node: the values are the element's attributes and the children
/// are its child elements. Numbers are read in the invariant culture; a value that does not parse
/// throws.
/// </summary>
public class XmlNodeCollection : INameValueCollection
{
    private readonly XmlNode node;

    public XmlNodeCollection(XmlNode node)
    {
        this.node = node;
    }

    public string Name
    {
        get { return node.Name; }
    }

    public string GetString(string name, string defaultValue)
    {
        XmlAttribute attribute = node.Attributes[name];
        return attribute != null ? attribute.Value : defaultValue;
    }

    public int GetInt(string name, int defaultValue)
    {
        string value = GetString(name, null);
        return value != null ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public float GetFloat(string name, float defaultValue)
    {
        string value = GetString(name, null);
        return value != null ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public bool GetBool(string name, bool defaultValue)
    {
        string value = GetString(name, null);
        return value != null ? bool.Parse(value) : defaultValue;
    }

    public List<INameValueCollection> GetChilds()
    {
        List<INameValueCollection> children = new List<INameValueCollection>();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                children.Add(new XmlNodeCollection(child));
            }
        }
        return children;
    }
}
