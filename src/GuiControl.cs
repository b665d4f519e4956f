/*
 * Marks a UI node and gives access to its transform and RectTransform, caching them after the
 * first read. It finds descendant nodes by name with a depth-first search, or by a dotted path
 * that runs that search once per path segment. FindComponent builds on the path lookup to return a
 * component from the node it finds. Unity's OnMouseDown and OnMouseUp callbacks are passed on to
 * C# events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

internal class GuiControl : MonoBehaviour
{
    public event EventHandler onMouseDown;
    public event EventHandler onMouseUp;
    
    #region Fields
    
    private Transform cachedTransform;
    
    private RectTransform cachedRectTransform;
    
    #endregion

    #region Properties

    public Transform Transform
    {
        get
        {
            // The Unity null check also resets the cache if the cached object was destroyed.
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }

            return cachedTransform;
        }
    }
    
    public RectTransform RectTransform
    {
        get
        {
            if (cachedRectTransform == null)
            {
                cachedRectTransform = GetComponent<RectTransform>();
            }

            return cachedRectTransform;
        }
    }

    #endregion
    
    #region Functions

    /// <summary>
    /// Depth-first, parent before children. The node itself is checked first, so searching from a
    /// node named controlName returns that node. Returns the first match, or null.
    /// </summary>
    private Transform GetChildWithName(Transform t, string controlName)
    {
        if (t.name == controlName)
        {
            return t;
        }
        
        foreach (Transform children in t)
        {
            if (children.name == controlName)
            {
                return children;
            }
            
            var result = GetChildWithName(children, controlName);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Gives at most one entry per direct child: either the child itself or the first match in that
    /// child's subtree. If t itself matches, the list holds only t.
    /// </summary>
    private List<Transform> GetChildListWithName(Transform t, string controlName)
    {
        var list = new List<Transform>();
        
        if (t.name == controlName)
        {
            list.Add(t);
            return list;
        }
        
        foreach (Transform children in t)
        {
            if (children.name == controlName)
            {
                list.Add(children);
            }
            else
            {
                var result = GetChildWithName(children, controlName);
                if (result != null)
                {
                    list.Add(result);
                }
            }
        }

        return list;
    }
    
    public GuiControl Find(string name)
    {
        var foundControlTransform = GetChildWithName(Transform, name);

        if (foundControlTransform != null)
        {
            // Null if a node with that name exists but has no GuiControl component.
            return foundControlTransform.gameObject.GetComponent<GuiControl>();
        }

        return null;
    }

    /// <summary>
    /// For "Panel.Inner.Button", the first segment "Panel" is searched anywhere under parent, then
    /// "Inner.Button" under that result. A missing segment passes a null parent on, which ends the
    /// lookup with null.
    /// </summary>
    public Transform FindTransform(Transform parent, string path)
    {
        if (parent == null || string.IsNullOrEmpty(path))
        {
            return null;
        }
        
        if (path.Contains(".")) 
        {
            var nextName = path.Substring(0, path.IndexOf('.'));
            
            return FindTransform(GetChildWithName(parent, nextName), path.Substring(path.IndexOf('.') + 1));
        }
        
        return GetChildWithName(parent, path);
    }

    public T FindComponent<T>(Transform parent, string path) where T : Component
    {
        var findTransform = FindTransform(parent, path);
        if (findTransform != null)
        {
            return findTransform.GetComponent<T>();
        }

        return null;
    }

    public T FindComponent<T>(string path) where T : Component
    {
        // Starts the search from this control's own transform.
        return FindComponent<T>(Transform, path);
    }
    
    /// <summary>
    /// Unity invokes this for clicks on this object's collider; the sender is this control.
    /// </summary>
    private void OnMouseDown()
    {
        if (onMouseDown != null)
        {
            onMouseDown(this, EventArgs.Empty);
        }
    }

    private void OnMouseUp()
    {
        if (onMouseUp != null)
        {
            onMouseUp(this, EventArgs.Empty);
        }
    }
    
    #endregion
}
