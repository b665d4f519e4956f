using UnityEngine;

/// <summary>
/// Passes the events of a GUI animation on to its frame: the animation clip calls OnAnimationEvent
/// with the event's number.
/// </summary>
class AnimationEventManager : MonoBehaviour
{
    public delegate void AnimationEventHandler(int eventId);

    public event AnimationEventHandler AnimationEvent;

    public void OnAnimationEvent(int eventId)
    {
        if (AnimationEvent != null)
        {
            AnimationEvent(eventId);
        }
    }

    public void RemoveAllListeners()
    {
        AnimationEvent = null;
    }
}
