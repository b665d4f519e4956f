/*
 * Moves this GameObject's local position in one of two modes and can spin it. Move is time-based:
 * every frame adds direction × (deltaTime / time). MoveConstantSpeed adds a fixed speed per
 * second, and Slowdown can reduce that speed to zero. Update runs both per-frame handlers, and
 * each returns early unless its own flag is set; starting one mode clears the other's flag. Both
 * modes clamp to the target once the distance travelled from the start reaches the total distance,
 * and both raise OnMoveFinish. Rotation runs separately as a coroutine.
 */
using System;
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class MoveControlEffect : MonoBehaviour
{
    public event EventHandler OnMoveFinish;

    public GuiControl RootControl { get; private set; }

    /// <summary>
    /// Set by Move and cleared when its time has passed or by Stop/Reset.
    /// </summary>
    private bool inTransition;

    private bool constantSpeedInTransition;

    private Vector3 direction;

    private Vector3 shiftPos;

    /// <summary>
    /// Squared start-to-target distance; comparing squared lengths avoids a square root each frame.
    /// </summary>
    private float directionSqrMagnitude;

    private bool pause;
    
    /// <summary>
    /// When set, the timed move still counts its time and raises OnMoveFinish but leaves the
    /// position unchanged.
    /// </summary>
    public bool IgnoreSetPosition;
    
    public bool RemoveListenersAtRestart = true;

    public bool Pause
    {
        get
        {
            return pause;
        }
        set
        {
            pause = value;
            // Unpausing restores the full speed and discards any slowdown progress.
            if (!pause)
            {
                currentMoveSpeed = moveSpeed;
            }
        }
    }

    private float startTime = -1;
    private float finishTime = -1;

    private float transitionTime = 1;

    private Vector3 startPos = Vector3.zero;
    private Vector3 targetPos = Vector3.zero;

    public void Start()
    {
        RootControl = gameObject.GetComponent<GuiControl>();
    }

    public void Move(Vector3 pos, float time)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }
        if (RootControl != null)
        {
            Pause = false;
            
            inTransition = true;
            constantSpeedInTransition = false;
            // Cleared so a new Move actually moves even if a previous caller froze the position.
            IgnoreSetPosition = false;
            transitionTime = time;

            startTime = Time.time;
            finishTime = Time.time + transitionTime;

            // The start is the current local position, so a move begun part-way continues from
            // wherever the object is.
            startPos = RootControl.transform.localPosition;
            targetPos = pos;

            directionSqrMagnitude = (targetPos- startPos).sqrMagnitude;
        }
    }

    private void Update()
    {
        TransitionUpdate();
        ConstantSpeedTransitionUpdate();
    }

    /// <summary>
    /// Example: start (0,0,0), target (100,0,0), time 2 s, deltaTime 0.02 gives a 1-unit step per
    /// frame. The step that would reach or pass 100 units from the start is clamped to the target.
    /// </summary>
    private void TransitionUpdate()
    {
        if (RootControl == null || !inTransition)
        {
            return;
        }
        
        startTime += Time.deltaTime;

        // Pushing finishTime forward keeps the remaining duration unchanged while paused.
        if (Pause)
        {
            finishTime += Time.deltaTime;
            return;
        }
        
        if (startTime >= finishTime)
        {
            inTransition = false;

            if (OnMoveFinish != null)
            {
                // Raised before this frame's position step below, so handlers see the position
                // from the previous frame.
                OnMoveFinish(this, EventArgs.Empty);
            }
        }

        
        // A zero or negative time skips moving entirely, which also avoids dividing by zero.
        if (transitionTime > 0 && !IgnoreSetPosition)
        {
            direction = targetPos - startPos;
            shiftPos = direction * (Time.deltaTime / transitionTime) + gameObject.transform.localPosition;

            if ((shiftPos - startPos).sqrMagnitude >= directionSqrMagnitude)
            {
                gameObject.transform.localPosition = targetPos;
            }
            else
            {
                gameObject.transform.localPosition = shiftPos;    
            }
        }
    }

    public void Reset()
    {
        // Unlike Stop, this leaves Pause as it is.
        if (RootControl == null)
        {
            return;
        }
        
        inTransition = false;
        constantSpeedInTransition = false;
        IgnoreSetPosition = false;
    }
    
    #region ConstantSpeed

    private float moveSpeed;
    private float currentMoveSpeed;

    private bool isSlowdownActive;
    private float slowdownSpeed;
    
    public void MoveConstantSpeed(Vector3 pos, float speed)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }
        if (RootControl != null)
        {
            Pause = false;
            
            inTransition = false;
            constantSpeedInTransition = true;

            startTime = Time.time;

            startPos = RootControl.transform.localPosition;
            targetPos = pos;
            
            moveSpeed = speed;
            currentMoveSpeed = moveSpeed;

            directionSqrMagnitude = (targetPos - startPos).sqrMagnitude;
            
            // Applies a first step at once instead of waiting for the next Update.
            ConstantSpeedTransitionUpdate();
        }
    }
    
    private void ConstantSpeedTransitionUpdate()
    {
        if (RootControl == null || !constantSpeedInTransition)
        {
            return;
        }
        
        // Pause does not freeze the object during a slowdown, so a decelerating move keeps
        // coasting.
        if (Pause && !isSlowdownActive)
        {
            startTime += Time.deltaTime;
            return;
        }

        if (isSlowdownActive)
        {
            // Subtracted once per call, not scaled by deltaTime. Example: moveSpeed 300 and
            // slowdown 10 reach 0 on the 30th call and fall below it on the 31st, where the speed
            // is clamped to 0. At speed 0 the object stands still and no finish event is raised.
            currentMoveSpeed -= slowdownSpeed;

            if (currentMoveSpeed < 0)
            {
                isSlowdownActive = false;
                currentMoveSpeed = 0;
            }
        }
        
        direction = targetPos - startPos;
        // Normalised, so each frame moves speed × deltaTime units. If start equals target, the
        // vector is zero, the 0 >= 0 test below passes, and the move finishes at once.
        direction.Normalize();

        shiftPos = direction * currentMoveSpeed * Time.deltaTime + gameObject.transform.localPosition;
        var shiftPosSqrMagnitude = (shiftPos - startPos).sqrMagnitude;

        if (shiftPosSqrMagnitude >= directionSqrMagnitude)
        {
            gameObject.transform.localPosition = targetPos;
            constantSpeedInTransition = false;
            
            if (OnMoveFinish != null)
            {
                OnMoveFinish(this, EventArgs.Empty);
            }
        }
        else
        {
            gameObject.transform.localPosition = shiftPos;    
        }
    }

    public void Slowdown(float speed)
    {
        // Ignored unless a constant-speed move is running.
        if (!constantSpeedInTransition)
        {
            return;
        }
        
        slowdownSpeed = speed;
        // Each call restarts the deceleration from full speed.
        currentMoveSpeed = moveSpeed;
        isSlowdownActive = true;
    }
    
    #endregion

    #region Rotation

    public void Rotate(float rotationSpeed)
    {
        StopRotation();
        // The coroutine is started by name so StopRotation can stop it by name. Stopping first
        // keeps repeated calls from stacking speeds.
        StartCoroutine("Rotation", rotationSpeed);
    }
    
    public void StopRotation()
    {
        StopCoroutine("Rotation");
    }

    /// <summary>
    /// Rotates about local Z by rotSpeed degrees per second until StopRotation is called or the
    /// GameObject is deactivated.
    /// </summary>
    private System.Collections.IEnumerator Rotation(object rotSpeed)
    {
        var rotationSpeed = (float)rotSpeed;
        
        while (true)
        {
            transform.Rotate(0, 0, rotationSpeed * Time.deltaTime, Space.Self);
            yield return null;
        }
    }
    
    #endregion
    
    /// <summary>
    /// Does not stop a running rotation.
    /// </summary>
    public void Stop()
    {
        inTransition = false;
        constantSpeedInTransition = false;
        Pause = false;
    }

    public void Dispose()
    {
        Stop();
        // With no control, both update handlers return early until Move or MoveConstantSpeed
        // fetches it again.
        RootControl = null;
    }

    internal void RemoveAllListeners()
    {
        OnMoveFinish = null;
    }
}
