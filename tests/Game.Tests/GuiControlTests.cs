/*
 * Checks GuiControl lookups on a Form > Panel > Inner > Title tree: a dotted path may skip levels,
 * a missing segment gives null, and the form's own name finds the form.
 */
using UnityEngine;
using Xunit;

public class GuiControlTests
{
    [Fact]
    public void FindsByNameAndByDottedPathAtAnyDepth()
    {
        var form = new GameObject("Form", typeof(RectTransform)).AddComponent<GuiControl>();
        var panel = GameSession.Node("Panel", form.transform);
        var inner = GameSession.Node("Inner", panel.transform);
        var title = GameSession.Node("Title", inner.transform).AddComponent<GuiControl>();
        // A second Title outside Panel, so the path must pick the nested one.
        GameSession.Node("Title", form.transform);

        Assert.Same(title, form.FindComponent<GuiControl>("Panel.Title"));
        Assert.Same(title.transform, form.FindTransform(form.transform, "Panel.Inner.Title"));
        Assert.Null(form.FindComponent<GuiControl>("Panel.Missing"));
        Assert.Same(form, form.Find("Form"));
    }
}
