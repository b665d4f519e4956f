using System.Collections;
using UnityEngine;

/// <summary>
/// The tutorial's pointing line: it runs from one point to another in the given seconds, over and
/// over until Stop.
/// </summary>
class TutorialLineFxBehaviour : FxBehaviour
{
    public void Play(Vector3 from, Vector3 to, float time)
    {
        Begin();
        StartCoroutine(Run(from, to, time));
    }

    private IEnumerator Run(Vector3 from, Vector3 to, float time)
    {
        while (true)
        {
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                transform.localPosition = Vector3.Lerp(from, to, t / time);
                yield return null;
            }
        }
    }
}
