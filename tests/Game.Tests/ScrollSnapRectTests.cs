using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScrollSnapRectTests
{
    [Fact]
    public void ADragPagesOnceAndIgnoredSwipesGoBack()
    {
        EngineLoop.Reset();
        var scrollBase = new GameObject("ScrollBase", typeof(RectTransform));
        var scroll = scrollBase.AddComponent<ScrollRect>();
        var items = new GameObject("MapItemsScroll", typeof(RectTransform));
        items.transform.SetParent(scrollBase.transform, false);
        items.AddComponent<GridLayoutGroup>().cellSize = new Vector2(400f, 600f);
        for (var i = 0; i < 21; i++)
        {
            new GameObject("Island" + i, typeof(RectTransform)).transform.SetParent(items.transform, false);
        }

        var content = (RectTransform)items.transform;
        scroll.content = content;
        var snap = scrollBase.AddComponent<ScrollSnapRect>();
        var snapped = -1;
        snap.OnSnappedElement += id => snapped = id;

        // As MapForm does: the page is set on Show, the pages are counted later in Init.
        snap.SetPage(3);
        snap.Init();
        Assert.Equal(-1200f, content.anchoredPosition.x);

        // 150 to the left is short of half a page but past a fifth of one, so it turns a page.
        snap.OnBeginDrag(null);
        content.anchoredPosition = new Vector2(-1350f, 0f);
        snap.OnEndDrag(null);
        Assert.True(EngineLoop.RunUntil(() => snapped == 4, 2f));
        Assert.Equal(-1600f, content.anchoredPosition.x);
        Assert.Equal(4, snap.CurrentId);

        snap.IgnoreSwipe = true;
        snap.OnBeginDrag(null);
        content.anchoredPosition = new Vector2(-2400f, 0f);
        snap.OnEndDrag(null);
        Assert.Equal(-1600f, content.anchoredPosition.x);
        Assert.Equal(4, snap.CurrentId);
    }
}
