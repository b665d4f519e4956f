// Stand-in for the HockeyApp crash reporter components: they write that they run to the log.
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("HockeyApp (Android): crash reporting on");
    }
}

public class HockeyAppIOS : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("HockeyApp (iOS): crash reporting on");
    }
}
