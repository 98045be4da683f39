// Stand-in for the LeanTween tweening library: tweens run over the frames of EngineLoop, inactive objects included;
// a tween whose GameObject was destroyed stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only these ease and loop values exist in this stub. LeanTween's own enum has many more, such as
/// easeOutQuad, easeInOutQuad and punch, which code here cannot name.
/// </summary>
public enum LeanTweenType
{
    linear, easeInSine, easeOutSine, easeInOutSine,
    easeInBack, easeOutBack, easeInOutBack, once, clamp, pingPong
}

public class LTDescr
{
    internal enum Kind { Move, MoveLocal, MoveLocalX, MoveLocalY, Scale, RotateZ, Alpha, Value, Call }

    public int id;
    internal GameObject _go;
    internal Kind _kind;
    internal Vector3 _from, _to;
    internal float _time, _delay, _passed;
    internal bool _started, _removed;
    internal LeanTweenType _ease = LeanTweenType.linear, _loopType = LeanTweenType.once;
    // Legs still to run (each ping-pong direction counts one); negative runs forever.
    internal int _loopCount;
    internal bool _backwards;
    internal Action _onComplete;
    internal Action<float> _onUpdateFloat;
    internal Action<Vector3> _onUpdateVector3;

    public LTDescr setDelay(float delay) { _delay = delay; return this; }
    public LTDescr setEase(LeanTweenType easeType) { _ease = easeType; return this; }
    public LTDescr setLoopCount(int loopCount)
    {
        if (_loopType == LeanTweenType.once) _loopType = LeanTweenType.clamp;
        _loopCount = loopCount == 0 ? 1 : loopCount;
        return this;
    }
    public LTDescr setLoopPingPong()
    {
        _loopType = LeanTweenType.pingPong;
        if (_loopCount == 0) _loopCount = -1;
        return this;
    }
    public LTDescr setLoopPingPong(int loops)
    {
        _loopType = LeanTweenType.pingPong;
        _loopCount = loops == 0 ? 1 : loops;
        return this;
    }
    public LTDescr setRepeat(int repeat)
    {
        if (_loopType == LeanTweenType.once) _loopType = LeanTweenType.clamp;
        _loopCount = repeat;
        return this;
    }
    public LTDescr setOnComplete(Action onComplete) { _onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { _onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate, object onUpdateParam = null) { _onUpdateVector3 = onUpdate; return this; }

    Vector3 Current()
    {
        var t = _go.transform;
        switch (_kind) {
            case Kind.Move: return t.position;
            case Kind.MoveLocal: case Kind.MoveLocalX: case Kind.MoveLocalY: return t.localPosition;
            case Kind.Scale: return t.localScale;
            case Kind.RotateZ: return new Vector3(t.localEulerAngles.z, 0, 0);
            case Kind.Alpha:
                var sr = _go.GetComponent<SpriteRenderer>();
                if (sr != null) return new Vector3(sr.color.a, 0, 0);
                var g = _go.GetComponent<UnityEngine.UI.Graphic>();
                if (g != null) return new Vector3(g.color.a, 0, 0);
                var cg = _go.GetComponent<CanvasGroup>();
                return new Vector3(cg != null ? cg.alpha : 1f, 0, 0);
        }
        return _from;
    }

    void Apply(Vector3 v)
    {
        var t = _go == null ? null : _go.transform;
        switch (_kind) {
            case Kind.Move: t.position = v; break;
            case Kind.MoveLocal: t.localPosition = v; break;
            case Kind.MoveLocalX: t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z); break;
            case Kind.MoveLocalY: t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z); break;
            case Kind.Scale: t.localScale = v; break;
            case Kind.RotateZ: var e = t.localEulerAngles; e.z = v.x; t.localEulerAngles = e; break;
            case Kind.Alpha:
                foreach (var sr in _go.GetComponents<SpriteRenderer>()) { var c = sr.color; c.a = v.x; sr.color = c; }
                foreach (var g in _go.GetComponents<UnityEngine.UI.Graphic>()) { var c = g.color; c.a = v.x; g.color = c; }
                foreach (var cg in _go.GetComponents<CanvasGroup>()) cg.alpha = v.x;
                break;
        }
        if (_kind == Kind.Call) return;
        _onUpdateFloat?.Invoke(v.x);
        _onUpdateVector3?.Invoke(v);
    }

    // Advances one frame; true when the tween is over.
    internal bool Update(float dt)
    {
        if (_go is object && !_go) return true;
        if (_delay > 0f) {
            _delay -= dt;
            if (_delay > 0f) return false;
            dt = -_delay;
        }
        if (!_started) {
            _started = true;
            if (_kind != Kind.Value && _kind != Kind.Call) _from = Current();
            if (_kind == Kind.MoveLocalX) _to = new Vector3(_to.x, _from.y, _from.z);
            if (_kind == Kind.MoveLocalY) _to = new Vector3(_from.x, _to.y, _from.z);
        }
        _passed += dt;
        float ratio = _time <= 0f ? 1f : Mathf.Clamp01(_passed / _time);
        float r = LeanTween.Ease(_ease, _backwards ? 1f - ratio : ratio);
        Apply(Vector3.LerpUnclamped(_from, _to, r));
        if (ratio < 1f) return false;
        if (_loopType == LeanTweenType.once || _loopCount == 1 || _loopCount == 0) {
            _onComplete?.Invoke();
            return true;
        }
        if (_loopCount > 0) _loopCount--;
        _passed = _time > 0f ? _passed - _time : 0f;
        if (_loopType == LeanTweenType.pingPong) _backwards = !_backwards;
        return false;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> _tweens = new List<LTDescr>();
    static int _nextId;

    static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 from, Vector3 to, float time)
    {
        var d = new LTDescr { id = ++_nextId, _go = go, _kind = kind, _from = from, _to = to, _time = time };
        _tweens.Add(d);
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Add(gameObject, LTDescr.Kind.Move, Vector3.zero, to, time);
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) => Add(gameObject, LTDescr.Kind.MoveLocal, Vector3.zero, to, time);
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => Add(gameObject, LTDescr.Kind.MoveLocalX, Vector3.zero, new Vector3(to, 0, 0), time);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => Add(gameObject, LTDescr.Kind.MoveLocalY, Vector3.zero, new Vector3(0, to, 0), time);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => Add(gameObject, LTDescr.Kind.RotateZ, Vector3.zero, new Vector3(to, 0, 0), time);
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(gameObject, LTDescr.Kind.Scale, Vector3.zero, to, time);
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);
    public static LTDescr alpha(GameObject gameObject, float to, float time) => Add(gameObject, LTDescr.Kind.Alpha, Vector3.zero, new Vector3(to, 0, 0), time);
    public static LTDescr value(GameObject gameObject, float from, float to, float time) => Add(gameObject, LTDescr.Kind.Value, new Vector3(from, 0, 0), new Vector3(to, 0, 0), time);
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time) => Add(gameObject, LTDescr.Kind.Value, from, to, time);
    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time) => Add(gameObject, LTDescr.Kind.Value, from, to, time);
    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
        Add(gameObject, LTDescr.Kind.Call, Vector3.zero, Vector3.zero, delayTime).setOnComplete(callback);

    public static bool isTweening(GameObject gameObject = null) =>
        _tweens.Any(t => !t._removed && (gameObject == null || t._go == gameObject));

    // Stops the object's tweens without calling their OnComplete.
    public static void cancel(GameObject gameObject)
    {
        foreach (var t in _tweens.Where(t => t._go is object && ReferenceEquals(t._go, gameObject))) t._removed = true;
    }
    public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete = false)
    {
        var t = _tweens.FirstOrDefault(x => x.id == uniqueId && !x._removed);
        if (t == null) return;
        t._removed = true;
        if (callOnComplete) t._onComplete?.Invoke();
    }

    internal static void Update()
    {
        float dt = Time.deltaTime;
        foreach (var t in _tweens.ToList()) {
            if (t._removed) continue;
            bool done;
            try { done = t.Update(dt); }
            catch (Exception e) { Debug.LogException(e); done = true; }
            if (done) t._removed = true;
        }
        _tweens.RemoveAll(t => t._removed);
    }

    public static void Reset() { _tweens.Clear(); _nextId = 0; }

    internal static float Ease(LeanTweenType ease, float t)
    {
        const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f;
        switch (ease) {
            case LeanTweenType.easeInSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
            case LeanTweenType.easeOutSine: return MathF.Sin(t * MathF.PI / 2f);
            case LeanTweenType.easeInOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInBack: return c3 * t * t * t - c1 * t * t;
            case LeanTweenType.easeOutBack: return 1f + c3 * MathF.Pow(t - 1f, 3f) + c1 * MathF.Pow(t - 1f, 2f);
            case LeanTweenType.easeInOutBack:
                return t < 0.5f
                    ? MathF.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2) / 2f
                    : (MathF.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
            default: return t;
        }
    }
}
