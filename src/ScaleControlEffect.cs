/*
 * Plays a chain of timed scale steps on the object's transform, provided it has a GuiControl.
 * Scale takes the first target and duration from each list and keeps the lists as queues. Each
 * Update adds a linear share of the gap between the step's start and target scale. When a step
 * ends it pops the next pair, or snaps to the last target and raises OnScaleFinish. The Play and
 * Simple methods only build preset lists and pass them to Scale.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class ScaleControlEffect : MonoBehaviour
{
    /// <summary>
    /// Any Update or Reset is skipped while this is null; Start and Scale both fill it from the
    /// same game object.
    /// </summary>
    GuiControl RootControl = null;

    public event EventHandler OnScaleFinish;

    bool inTransition = false;

    /// <summary>
    /// Starts as Time.time for a step and grows by deltaTime each frame, so it serves as the step's
    /// clock against finishTime.
    /// </summary>
    float startTime = -1;
    float finishTime = -1;
    /// <summary>
    /// A zero duration makes finishTime equal startTime, so the step ends on the next frame and the
    /// division in Update is never reached.
    /// </summary>
    float transitionTime = 1.0f;

    Vector3 startScale = Vector3.zero;
    Vector3 targetScale = Vector3.one;

    // Scale列表，逐个播放
    List<Vector3> scaleList = null;

    // Time列表，逐个播放的时间
    List<float> timeList = null;

    public void Start()
    {
        RootControl = gameObject.GetComponent<GuiControl>();
    }

    /// <summary>
    /// The lists are used in place, not copied: the first entry of each is removed here and the
    /// rest in Update, so the caller's lists end up empty. A later call replaces the queues and any
    /// running chain.
    /// </summary>
    public void Scale(List<Vector3> scales, List<float> times)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }

        if (RootControl != null)
        {
            if (null == times || times.Count == 0)
            {
                // With no times, the step ends on the next frame; the remaining-step check in
                // Update then reads the scale queue.
                transitionTime = 0;
            }
            else
            {
                timeList = times;
                transitionTime = timeList[0];
                timeList.RemoveAt(0);
            }

            if (null == scales || scales.Count == 0)
            {
                // With no scales, the single step goes to unit scale.
                targetScale = Vector3.one;
            }
            else
            {
                scaleList = scales;
                targetScale = scaleList[0];
                scaleList.RemoveAt(0);
            }

            startTime = Time.time;
            finishTime = Time.time + transitionTime;
            inTransition = true;
            // The step starts from the current scale, so a chain begun halfway through another one
            // goes on from there without a jump.
            startScale = RootControl.transform.localScale;
        }
    }

    public bool IsScaleActive()
    {
        return inTransition;
    }

    void Update()
    {
        if (RootControl == null || !inTransition)
        {
            return;
        }

        startTime += Time.deltaTime;

        // The frame that ends a step adds no scale change; the next step only starts moving on the
        // frame after.
        if (startTime >= finishTime)
        {
            // 查找后一个
            if (scaleList.Count > 0)
            {
                transitionTime = timeList[0];
                timeList.RemoveAt(0);
                targetScale = scaleList[0];
                scaleList.RemoveAt(0);

                startTime = Time.time;
                finishTime = Time.time + transitionTime;

                // Intermediate steps don't snap to their target, so the next step starts from
                // wherever the summed increments stopped.
                startScale = RootControl.transform.localScale;
            }
            else
            {
                inTransition = false;
                // Only the last target is set exactly, which removes any gap left by the summed
                // per-frame increments.
                gameObject.transform.localScale = targetScale;
                if (OnScaleFinish != null)
                {
                    OnScaleFinish(this, EventArgs.Empty);
                }
            }
        }
        else
        {
            // Linear interpolation: for PlayFormShowScaleAnimation from zero scale, the gap is 1
            // and the duration 0.25s, so a 0.05s frame adds 0.2 to x, y and z.
            Vector3 sc = (targetScale - startScale);
            Vector3 deltaSc = sc * (Time.deltaTime / transitionTime);
            gameObject.transform.localScale += deltaSc;
        }
    }

    /// <summary>
    /// Stops the chain and sets unit scale without clearing the queued lists or raising
    /// OnScaleFinish; the next Scale call replaces the lists.
    /// </summary>
    public void Reset()
    {
        if (RootControl != null)
        {
            inTransition = false;
            gameObject.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// A quick bounce: to 1.1, down to 0.95, back to 1, each step 0.1s, with z kept at 1.
    /// </summary>
    public void SimpleScaleAnim()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(new Vector3(0.95f, 0.95f, 1.0f));
        scales.Add(new Vector3(1.0f, 1.0f, 1.0f));
        List<float> times = new List<float>();
        times.Add(0.1f);
        times.Add(0.1f);
        times.Add(0.1f);

        Scale(scales, times);
    }

    /// <summary>
    /// Swells to 1.1 for 0.15s, then shrinks to zero over 0.25s.
    /// </summary>
    public void SimpleHideAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(Vector3.zero);
        List<float> times = new List<float>();
        times.Add(0.15f);
        times.Add(0.25f);

        Scale(scales, times);
    }

    public void SimpleShowAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(Vector3.one);
        List<float> times = new List<float>();
        times.Add(0.25f);
        times.Add(0.15f);

        Scale(scales, times);
    }

    // 默认放大动画
    public void DefaultScaleAnim()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(new Vector3(1.2f, 1.0f, 1.0f));
        scales.Add(new Vector3(1.0f, 1.2f, 1.0f));
        scales.Add(new Vector3(1.0f, 1.0f, 1.0f));
        List<float> times = new List<float>();
        times.Add(0.1f);
        times.Add(0.1f);
        times.Add(0.1f);

        Scale(scales, times);
    }

    // Gem Animation
    public void PlayGemAnimation(float offset = 0, float scaleSize = 0.2f)
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(new Vector3(1, 1, 1));
        scales.Add(new Vector3(1 + scaleSize, 1, 1));
        scales.Add(new Vector3(1, 1 + scaleSize, 1));
        scales.Add(new Vector3(1, 1, 1));
        scales.Add(new Vector3(1 + scaleSize * 0.5f, 1, 1));
        scales.Add(new Vector3(1, 1, 1));
        scales.Add(new Vector3(1, 1 + scaleSize * 0.5f, 1));
        scales.Add(new Vector3(1, 1, 1));

        List<float> times = new List<float>();
        times.Add(offset);
        times.Add(0.1f);
        times.Add(0.1f);
        times.Add(0.1f);
        times.Add(0.08f);
        times.Add(0.08f);
        times.Add(0.08f);
        times.Add(0.08f);

        Scale(scales, times);
    }

    // 界面出现缩放动画, 播放效果完成后, scale 将会恢复到 1.0
    public void PlayFormShowScaleAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.one);

        List<float> times = new List<float>();
        times.Add(0.25f);

        Scale(scales, times);
    }

    // 界面隐藏缩放动画
    public void PlayFormScaleHideAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(Vector3.zero);

        List<float> times = new List<float>();
        times.Add(0.3f);
        times.Add(0.15f);
        times.Add(0.25f);

        Scale(scales, times);
    }

    // 界面按钮缩放显示动画, 播放效果完成后, scale 将会恢复到 1.0
    public void PlayButtonScaleShowAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.zero);
        scales.Add(new Vector3(1.1f, 1.1f, 1f));
        scales.Add(Vector3.one);

        List<float> times = new List<float>();
        times.Add(0.1f);
        times.Add(0.1f);
        times.Add(0.2f);

        Scale(scales, times);
    }

    // 界面延迟按钮缩放显示动画, 播放效果完成后, scale 将会恢复到 1.0
    public void PlayButtonDelayedScaleShowAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.zero);
        scales.Add(new Vector3(1.1f, 1.1f, 1f));
        scales.Add(Vector3.one);

        List<float> times = new List<float>();
        times.Add(1.0f);
        times.Add(0.1f);
        times.Add(0.2f);

        Scale(scales, times);
    }

    // 界面按钮缩放隐藏动画
    public void PlayButtonScaleHideAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(Vector3.zero);

        List<float> times = new List<float>();
        times.Add(0.1f);
        times.Add(0.1f);
        times.Add(0.2f);

        Scale(scales, times);
    }

    /// <summary>
    /// Two pulses to 1.1 and back, each step 0.15s, so 0.6s in all.
    /// </summary>
    public void PlayButtonIdleAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(new Vector3(1.1f, 1.1f, 1f));
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1f));
        scales.Add(Vector3.one);

        List<float> times = new List<float>();
        times.Add(0.15f);
        times.Add(0.15f);
        times.Add(0.15f);
        times.Add(0.15f);

        Scale(scales, times);
    }

    public void PlayBreathingAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1f));
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(Vector3.one);

        List<float> times = new List<float>();
        times.Add(0.5f);
        times.Add(0.5f);
        times.Add(0.5f);
        times.Add(0.5f);
        times.Add(0.5f);

        // When breathing is turned off, every target becomes unit scale, so the chain still runs
        // its five 0.5s steps (2.5s) and still raises OnScaleFinish, with no visible change.
        if (!FormManager.Instance.BreathEnable)
        {
            for (int i = 0; i < scales.Count; i++)
            {
                scales[i] = Vector3.one;
            }
        }

        Scale(scales, times);
    }

    /// <summary>
    /// Same breathing steps, without the FormManager setting check.
    /// </summary>
    public void PlayForceBreathingAnimation()
    {
        List<Vector3> scales = new List<Vector3>();
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1f));
        scales.Add(Vector3.one);
        scales.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scales.Add(Vector3.one);

        List<float> times = new List<float>();
        times.Add(0.5f);
        times.Add(0.5f);
        times.Add(0.5f);
        times.Add(0.5f);
        times.Add(0.5f);

        Scale(scales, times);

    }

    /// <summary>
    /// Empties the queues and drops the component reference, so Update does nothing until Scale
    /// fetches the component again; OnScaleFinish is not raised.
    /// </summary>
    public void Dispose()
    {
        if(null != scaleList)
        {
            scaleList.Clear();
        }

        if(null != timeList)
        {
            timeList.Clear();
        }

        inTransition = false;
        RootControl = null;
    }

    /// <summary>
    /// Drops every subscriber to OnScaleFinish at once.
    /// </summary>
    public void RemoveAllListeners()
    {
        if (null != OnScaleFinish)
        {
            OnScaleFinish = null;
        }
    }
}
