// Replacement for LeanTween (outside code that no registry serves): the tweens that the game starts, moved by
// the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only three ease types exist here; LeanTween's own LeanTweenType has many more.
/// </summary>
public enum LeanTweenType { linear, easeOutBack, easeInBack }

public class LTDescr
{
    internal GameObject target;
    internal Vector3 from, to;
    internal Action<Vector3> apply;
    internal float time, elapsed;
    internal LeanTweenType ease;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    // The engine stand-in has no time scale: game time is already the estimated real time.
    public LTDescr setUseEstimatedTime(bool useEstimatedTime)
    {
        return this;
    }

    internal bool Step(float dt)
    {
        elapsed += dt;
        float t = Math.Min(1, elapsed / time);
        const float s = 1.70158f;
        float k = ease == LeanTweenType.easeOutBack ? (t - 1) * (t - 1) * ((s + 1) * (t - 1) + s) + 1
            : ease == LeanTweenType.easeInBack ? t * t * ((s + 1) * t - s) : t;
        apply(new Vector3(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k, from.z + (to.z - from.z) * k));
        return t >= 1;
    }
}

public static class LeanTween
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, new Vector3(t.localPosition.x, 0, 0), new Vector3(to, 0, 0), time,
            v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, t.localScale, to, time, v => t.localScale = v);
    }

    static LTDescr Add(GameObject target, Vector3 from, Vector3 to, float time, Action<Vector3> apply)
    {
        var tween = new LTDescr { target = target, from = from, to = to, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    internal static void Update(float dt)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (!tween.target || tween.Step(dt))
            {
                tweens.Remove(tween);
                if (tween.target)
                    tween.onComplete?.Invoke();
            }
        }
    }
}
