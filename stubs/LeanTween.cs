// Stand-in for LeanTween (tweening library): the tweens the game's scripts start, advanced each
// frame by the scaled frame time from a hidden object kept across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only two ease types are defined in this stub; the real LeanTweenType has many more, such as
/// easeInQuad and easeOutElastic.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeOutCubic,
}

public class LTDescr
{
    internal GameObject gameObject;
    internal float time;
    internal Action<float> onUpdate;
    private float passed;
    private LeanTweenType ease;
    private bool pingPong;
    private Action<object> onComplete;

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = _ => onComplete();
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setEase(LeanTweenType ease)
    {
        this.ease = ease;
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        pingPong = true;
        return this;
    }

    // Moves the tween on by dt; true once it has reached its end (never for a ping-pong loop).
    internal bool step(float dt)
    {
        passed += dt;
        var t = time > 0 ? passed / time : 1f;
        if (pingPong) t = 1f - Math.Abs(t % 2f - 1f);
        var done = !pingPong && t >= 1f;
        if (done) t = 1f;
        if (ease == LeanTweenType.easeOutCubic) t = 1f - (1f - t) * (1f - t) * (1f - t);
        onUpdate(t);
        return done;
    }

    internal void complete()
    {
        // The argument here is always null, whereas the real library passes whatever
        // setOnCompleteParam stored.
        if (onComplete != null) onComplete(null);
    }
}

public class LeanTween : MonoBehaviour
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTween host;

    public static LTDescr move(RectTransform rt, Vector2 to, float time)
    {
        var from = rt.anchoredPosition;
        return value(rt.gameObject, p => rt.anchoredPosition = from + (to - from) * p, 0f, 1f, time);
    }

    public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
    {
        var from = go.transform.localPosition;
        return value(go, p => go.transform.localPosition = from + (to - from) * p, 0f, 1f, time);
    }

    public static LTDescr moveX(RectTransform rt, float to, float time)
    {
        return value(rt.gameObject, x => rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y), rt.anchoredPosition.x, to, time);
    }

    public static LTDescr moveY(RectTransform rt, float to, float time)
    {
        return value(rt.gameObject, y => rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y), rt.anchoredPosition.y, to, time);
    }

    public static LTDescr scaleX(GameObject go, float to, float time)
    {
        return value(go, x => {
            var scale = go.transform.localScale;
            scale.x = x;
            go.transform.localScale = scale;
        }, go.transform.localScale.x, to, time);
    }

    public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time)
    {
        if (host == null) {
            var hostObject = new GameObject("LeanTween");
            hostObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(hostObject);
            host = hostObject.AddComponent<LeanTween>();
        }
        var tween = new LTDescr { gameObject = go, time = time, onUpdate = p => callOnUpdate(from + (to - from) * p) };
        tweens.Add(tween);
        return tween;
    }

    public static void cancel(GameObject go)
    {
        tweens.RemoveAll(tween => tween.gameObject == go);
    }

    public static void cancelAll()
    {
        tweens.Clear();
    }

    // Runs over a copy: a tween a callback starts moves from the next frame; one it cancels stops now.
    private void Update()
    {
        foreach (var tween in tweens.ToArray()) {
            if (!tweens.Contains(tween)) continue;
            if (tween.gameObject == null) {
                tweens.Remove(tween);
            } else if (tween.step(Time.deltaTime)) {
                tweens.Remove(tween);
                tween.complete();
            }
        }
    }
}
