using System.Collections;
using UnityEngine;

/// <summary>
/// The medal a finished building gives: it rises to the island's star holder in RISE_TIME, flies
/// to the star of the info panel in FLY_TIME and raises onBehaviorComplete there. Id tells the
/// builds apart.
/// </summary>
class GetMedalFxBehaviour : FxBehaviour
{
    private const float RISE_TIME = 0.5f;
    private const float FLY_TIME = 1f;

    public int Id;

    public override void Play()
    {
        Begin();
    }

    /// <summary>
    /// Positions are in the space of the medal's parent; isRight picks the side it swings to.
    /// </summary>
    public void SetDirection(bool isRight, Vector3 target, Vector3 starHolder)
    {
        SetTrigger(isRight ? "fly_right" : "fly_left");
        StartCoroutine(Fly(target, starHolder));
    }

    private IEnumerator Fly(Vector3 target, Vector3 starHolder)
    {
        yield return Move(transform.localPosition, starHolder, RISE_TIME);
        yield return Move(starHolder, target, FLY_TIME);
        Finish();
    }

    private IEnumerator Move(Vector3 from, Vector3 to, float time)
    {
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            transform.localPosition = Vector3.Lerp(from, to, t / time);
            yield return null;
        }
        transform.localPosition = to;
    }
}
