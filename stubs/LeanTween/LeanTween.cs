// Stand-in for LeanTween (LeanTween, LTDescr, LeanTweenType): the tweens the game starts, advanced
// once per frame from EngineLoop.OnFrame by Time.deltaTime, with delays, repeats, ping-pong, easing
// and completion callbacks; cancel by GameObject or id.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only three of LeanTween's ease types exist here. The library's LeanTweenType also has quadratic,
/// cubic, elastic, bounce and other curves, so those names do not compile against this stub.
/// </summary>
public enum LeanTweenType { linear, easeInBack, easeOutBack }

public class LTDescr
{
    static int nextId;

    internal GameObject owner;
    internal bool hasOwner, started, removed, recursive = true, backward, pingPongLoop;
    internal float time, delay, delayPassed, passed, from, to = 1f, overshoot = 1f;
    internal int loopCount = 1;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action startup;
    internal Action<float, float> apply;
    Action onComplete;
    Action<float, float> onUpdateRatio;

    public int id { get; } = ++nextId;

    internal LTDescr(GameObject owner, float time)
    {
        this.owner = owner;
        hasOwner = !ReferenceEquals(owner, null);
        this.time = time;
    }

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setOvershoot(float overshoot) { this.overshoot = overshoot; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdateRatio(Action<float, float> onUpdateRatio) { this.onUpdateRatio = onUpdateRatio; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setRecursive(bool useRecursion) { recursive = useRecursion; return this; }
    public LTDescr setRepeat(int repeat) { loopCount = repeat; return this; }

    public LTDescr setLoopPingPong()
    {
        loopCount = -1;
        pingPongLoop = true;
        return this;
    }

    internal void Update(float dt)
    {
        if (removed) return;
        if (hasOwner && owner == null) { LeanTween.Remove(this); return; }
        if (delayPassed < delay)
        {
            delayPassed += dt;
            if (delayPassed < delay) return;
            dt = delayPassed - delay;
        }
        if (!started) { started = true; startup?.Invoke(); }
        passed += dt;
        while (passed >= time)
        {
            if (loopCount >= 0 && --loopCount <= 0)
            {
                Render(1f);
                LeanTween.Remove(this);
                onComplete?.Invoke();
                return;
            }
            if (time <= 0f) { passed = 0f; break; }
            Render(1f);
            passed -= time;
            if (pingPongLoop) backward = !backward;
        }
        Render(time > 0f ? passed / time : 1f);
    }

    void Render(float ratio)
    {
        if (removed) return;
        if (backward) ratio = 1f - ratio;
        float e = Ease(ratio);
        apply?.Invoke(e, ratio);
        onUpdateRatio?.Invoke(from + (to - from) * e, ratio);
    }

    float Ease(float t)
    {
        float s = 1.70158f * overshoot;
        switch (ease)
        {
            case LeanTweenType.easeInBack: return t * t * ((s + 1) * t - s);
            case LeanTweenType.easeOutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
            default: return t;
        }
    }
}

public class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static bool hooked;

    // LeanTween preallocates its pool here; a list needs no capacity.
    public static void init(int maxSimultaneousTweens) { }

    public static LTDescr value(GameObject gameObject, Action<float, float> callOnUpdateRatio, float from, float to, float time)
    {
        var d = Add(gameObject, time, from, to);
        d.apply = (e, ratio) => callOnUpdateRatio(from + (to - from) * e, ratio);
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
        Add(gameObject, delayTime, 0f, 1f).setOnComplete(callback);

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) =>
        Float(gameObject, () => gameObject.transform.localPosition.x,
            v => { var p = gameObject.transform.localPosition; p.x = v; gameObject.transform.localPosition = p; }, to, time);

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) =>
        Float(gameObject, () => gameObject.transform.localPosition.y,
            v => { var p = gameObject.transform.localPosition; p.y = v; gameObject.transform.localPosition = p; }, to, time);

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var d = Add(gameObject, time, 0f, 1f);
        Vector3 start = default;
        d.startup = () => start = gameObject.transform.localScale;
        d.apply = (e, r) => gameObject.transform.localScale = start + (to - start) * e;
        return d;
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);

    // Adds `add` degrees about the local axis to the starting local angles.
    public static LTDescr rotateAroundLocal(RectTransform rectTrans, Vector3 axis, float add, float time)
    {
        var d = Add(rectTrans.gameObject, time, 0f, add);
        Vector3 start = default;
        d.startup = () => start = rectTrans.localEulerAngles;
        // Adding axis times degrees to the Euler angles matches a turn about the axis only when
        // the axis is a single unit x, y or z. For a mixed axis the result differs from LeanTween,
        // which rotates about the axis itself.
        d.apply = (e, r) => rectTrans.localEulerAngles = start + axis * (add * e);
        return d;
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) =>
        Float(canvasGroup.gameObject, () => canvasGroup.alpha, v => canvasGroup.alpha = v, to, time);

    public static LTDescr alpha(RectTransform rectTrans, float to, float time) => alpha(rectTrans.gameObject, to, time);

    // Fades the UI graphics of the object, and of its children unless setRecursive(false).
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        var d = Add(gameObject, time, 0f, to);
        Graphic[] graphics = null;
        float[] starts = null;
        d.startup = () =>
        {
            graphics = d.recursive ? gameObject.GetComponentsInChildren<Graphic>() : gameObject.GetComponents<Graphic>();
            starts = Array.ConvertAll(graphics, g => g.color.a);
        };
        d.apply = (e, r) =>
        {
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] == null) continue;
                var c = graphics[i].color;
                graphics[i].color = new Color(c.r, c.g, c.b, starts[i] + (to - starts[i]) * e);
            }
        };
        return d;
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (var d in tweens.ToArray())
            if (ReferenceEquals(d.owner, gameObject)) Remove(d);
    }

    public static void cancel(GameObject gameObject, int uniqueId)
    {
        foreach (var d in tweens.ToArray())
            if (d.id == uniqueId && ReferenceEquals(d.owner, gameObject)) Remove(d);
    }

    static LTDescr Float(GameObject gameObject, Func<float> get, Action<float> set, float to, float time)
    {
        var d = Add(gameObject, time, 0f, to);
        d.startup = () => d.from = get();
        d.apply = (e, r) => set(d.from + (to - d.from) * e);
        return d;
    }

    static LTDescr Add(GameObject gameObject, float time, float from, float to)
    {
        if (!hooked) { hooked = true; EngineLoop.OnFrame += Step; }
        var d = new LTDescr(gameObject, time) { from = from, to = to };
        tweens.Add(d);
        return d;
    }

    internal static void Remove(LTDescr d)
    {
        d.removed = true;
        tweens.Remove(d);
    }

    static void Step()
    {
        float dt = Time.deltaTime;
        foreach (var d in tweens.ToArray())
        {
            // A failing tween is logged and dropped; the others go on.
            try { d.Update(dt); }
            catch (Exception e) { Debug.LogException(e); Remove(d); }
        }
    }
}
