using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A prize box that parachutes down to the scene selector. It flies to its target at the given
/// speed; when it lands its click area shows and the landing callback runs. Open plays the opening
/// and raises onBehaviorComplete after OPEN_TIME.
/// </summary>
class FlyPrizeBoxeFxBehaviour : FxBehaviour
{
    private const float OPEN_TIME = 1f;

    private GuiControl clickHolder;

    public override void Play()
    {
        Begin();
    }

    public void SetTarget(Vector3 target, float speed, GuiControl clickHolder, Action onLanded)
    {
        this.clickHolder = clickHolder;
        StartCoroutine(Fly(target, speed, onLanded));
    }

    public void Open()
    {
        if (clickHolder != null)
        {
            clickHolder.gameObject.SetActive(false);
        }
        SetTrigger("open");
        After(OPEN_TIME, Finish);
    }

    private IEnumerator Fly(Vector3 target, float speed, Action onLanded)
    {
        while (transform.localPosition != target)
        {
            yield return null;
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
        }

        SetTrigger("landed");
        if (clickHolder != null)
        {
            clickHolder.gameObject.SetActive(true);
        }
        if (onLanded != null)
        {
            onLanded();
        }
    }
}
