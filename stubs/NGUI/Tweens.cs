// Replacement for NGUI's UITweener, TweenAlpha, TweenPosition and TweenScale (small working version for the console host).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the tweens. While enabled, each Update moves tweenFactor by unscaled time / duration
/// in the current direction and applies it; at the end it applies the end value, disables
/// itself and runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float m_Factor;
    private bool m_Forward = true;

    public float tweenFactor { get { return m_Factor; } set { m_Factor = NGUITools.Clamp01(value); } }

    /// <summary>True while playing towards "to".</summary>
    public bool isForward { get { return m_Forward; } }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    public void Play(bool forward)
    {
        m_Forward = forward;
        enabled = true;
    }

    /// <summary>Puts the factor at the start of the current direction and applies it.</summary>
    public void ResetToBeginning()
    {
        m_Factor = m_Forward ? 0f : 1f;
        OnUpdate(m_Factor);
    }

    /// <summary>Applies the factor (0 = from, 1 = to) and stops at the ends.</summary>
    public void Sample(float factor, bool isFinished)
    {
        m_Factor = NGUITools.Clamp01(factor);
        OnUpdate(m_Factor);
        if (!isFinished) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    // Protected so that the engine's lookup finds it on the derived tween types.
    protected virtual void Update()
    {
        float step = duration > 0f ? Time.unscaledDeltaTime / duration : 1f;
        float f = m_Factor + (m_Forward ? step : -step);
        bool done = m_Forward ? f >= 1f : f <= 0f;
        Sample(f, done);
    }

    protected abstract void OnUpdate(float factor);

    internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
}

/// <summary>Fades a UIWidget, else a UIPanel, else a SpriteRenderer on the same object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) return w.alpha;
            UIPanel p = GetComponent<UIPanel>();
            if (p != null) return p.alpha;
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            return sr != null ? sr.color.a : 1f;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) { w.alpha = value; return; }
            UIPanel p = GetComponent<UIPanel>();
            if (p != null) { p.alpha = value; return; }
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null) { Color c = sr.color; c.a = value; sr.color = c; }
        }
    }

    protected override void OnUpdate(float factor) { value = Lerp(from, to, factor); }
}

/// <summary>Moves transform.localPosition from -> to.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor) { transform.localPosition = from + (to - from) * factor; }
}

/// <summary>Scales transform.localScale from -> to.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor) { transform.localScale = from + (to - from) * factor; }
}
