using UnityEngine;

/// <summary>
/// A MonoBehaviour that lives once: instance finds the component in the scene, or creates an
/// object that holds it, and then calls OnCreate once.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T singleton;

    public static T instance
    {
        get
        {
            if (singleton == null)
            {
                singleton = FindObjectOfType<T>();
                if (singleton == null)
                {
                    singleton = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                singleton.OnCreate();
            }

            return singleton;
        }
    }

    protected virtual void OnCreate()
    {
    }
}
