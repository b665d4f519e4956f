using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pages the horizontal ScrollRect on the same object one cell at a time: page n lies at content x
/// = -n * cellSize.x, and the pages are the content's children. When a drag ends the content
/// glides to the nearest page, or to the next page in the drag's direction once the drag went
/// further than a fifth of a cell, and OnSnappedElement reports the page it stopped on.
/// </summary>
internal class ScrollSnapRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    private const float SWIPE_PART = 0.2f;
    private const float SNAP_SPEED = 10f;

    public event Action<int> OnSnappedElement;
    public event Action OnDragStarted;
    public event Action OnDragEnded;

    /// <summary>
    /// Width of a page. Init takes it from the content's grid, cell plus spacing, when there is one.
    /// </summary>
    public Vector2 cellSize;

    /// <summary>
    /// While set, a drag neither raises events nor changes the page; the content goes back to it.
    /// </summary>
    public bool IgnoreSwipe;

    private int page;
    private int pageCount;
    private bool dragging;
    private bool snapping;
    private float dragStartX;

    public ScrollRect ScrollRect { get; private set; }

    public bool Inited { get; private set; }

    /// <summary>
    /// The page set or snapped to; while a drag or a glide runs, the page nearest the content.
    /// </summary>
    public int CurrentId
    {
        get { return dragging || snapping ? NearestPage() : page; }
    }

    public Vector2 CurrentPosition
    {
        get { return ScrollRect.content.anchoredPosition; }
    }

    private void Awake()
    {
        ScrollRect = GetComponent<ScrollRect>();
    }

    /// <summary>
    /// Call once the content holds its pages; a page set before is applied here.
    /// </summary>
    public void Init()
    {
        ScrollRect = GetComponent<ScrollRect>();
        GridLayoutGroup grid = ScrollRect.content.GetComponent<GridLayoutGroup>();
        if (grid != null)
        {
            cellSize = grid.cellSize + grid.spacing;
        }

        pageCount = ScrollRect.content.childCount;
        Inited = true;
        SetPage(page);
    }

    /// <summary>
    /// Jumps to the page at once, without OnSnappedElement.
    /// </summary>
    public void SetPage(int id)
    {
        page = id;
        snapping = false;
        if (Inited)
        {
            page = Mathf.Clamp(id, 0, pageCount - 1);
            ScrollRect.StopMovement();
            ScrollRect.content.anchoredPosition = PagePosition(page);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!Inited || IgnoreSwipe)
        {
            return;
        }

        dragging = true;
        snapping = false;
        dragStartX = CurrentPosition.x;
        if (OnDragStarted != null)
        {
            OnDragStarted();
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!Inited)
        {
            return;
        }

        if (!dragging)
        {
            SetPage(page);
            return;
        }

        dragging = false;
        if (OnDragEnded != null)
        {
            OnDragEnded();
        }

        int target = NearestPage();
        float moved = CurrentPosition.x - dragStartX;
        if (target == page && Mathf.Abs(moved) > cellSize.x * SWIPE_PART)
        {
            target = Mathf.Clamp(page + (moved < 0f ? 1 : -1), 0, pageCount - 1);
        }

        page = target;
        ScrollRect.StopMovement();
        snapping = true;
    }

    private void Update()
    {
        if (!snapping)
        {
            return;
        }

        Vector2 target = PagePosition(page);
        Vector2 position = Vector2.Lerp(CurrentPosition, target, SNAP_SPEED * Time.deltaTime);
        if ((position - target).magnitude < 1f)
        {
            position = target;
            snapping = false;
        }

        ScrollRect.content.anchoredPosition = position;
        if (!snapping && OnSnappedElement != null)
        {
            OnSnappedElement(page);
        }
    }

    /// <summary>
    /// Stops any glide and forgets the pages; Init must run again before paging.
    /// </summary>
    public void Reset()
    {
        dragging = false;
        snapping = false;
        Inited = false;
    }

    private int NearestPage()
    {
        return Mathf.Clamp(Mathf.RoundToInt(-CurrentPosition.x / cellSize.x), 0, pageCount - 1);
    }

    private Vector2 PagePosition(int id)
    {
        return new Vector2(-id * cellSize.x, CurrentPosition.y);
    }
}
