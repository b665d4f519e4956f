using UnityEngine;
using Xunit;

public class GuiControlTests
{
    private static GameObject Node(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    [Fact]
    public void FindsByNameAndByDottedPathAtAnyDepth()
    {
        var form = new GameObject("Form", typeof(RectTransform)).AddComponent<GuiControl>();
        var panel = Node("Panel", form.transform);
        var inner = Node("Inner", panel.transform);
        var title = Node("Title", inner.transform).AddComponent<GuiControl>();
        Node("Title", form.transform);

        Assert.Same(title, form.FindComponent<GuiControl>("Panel.Title"));
        Assert.Same(title.transform, form.FindTransform(form.transform, "Panel.Inner.Title"));
        Assert.Null(form.FindComponent<GuiControl>("Panel.Missing"));
        Assert.Same(form, form.Find("Form"));
    }
}
