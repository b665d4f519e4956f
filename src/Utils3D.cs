/*
 * Each camera lookup searches the loaded scene by exact name on every call. FindTransformByName
 * and SetLayerRecursively walk the hierarchy recursively from the given object down.
 */
using UnityEngine;

/// <summary>
/// Lookups in the 3D scene: the cameras by name, a transform by name at any depth, and layers.
/// </summary>
internal static class Utils3D
{
    public static GameObject FindCamera()
    {
        return GameObject.Find("Camera");
    }

    public static GameObject FindUiCamera()
    {
        return GameObject.Find("UICamera");
    }

    public static GameObject FindFxCamera()
    {
        return GameObject.Find("FxCamera");
    }

    /// <summary>
    /// Depth-first: a node is checked before its children, children in order, so the first match
    /// found wins over deeper or later ones.
    /// </summary>
    public static Transform FindTransformByName(this Transform root, string name)
    {
        // A missing root yields null, so chained lookups can be passed null.
        if (root == null)
        {
            return null;
        }

        if (root.name == name)
        {
            return root;
        }

        foreach (Transform child in root)
        {
            var found = FindTransformByName(child, name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Sets the layer on the object and on every descendant.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
