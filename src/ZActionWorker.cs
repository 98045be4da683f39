using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs timed actions side by side; its owner advances them from its Update and finished ones are
/// dropped.
/// </summary>
public class ZActionWorker
{
    private List<MoveSplineAction> _actions = new List<MoveSplineAction>();

    public void AddParalelAction(MoveSplineAction action)
    {
        _actions.Add(action);
    }

    public void UpdateActions(float dt)
    {
        for (int i = _actions.Count - 1; i >= 0; i--) {
            if (_actions[i].UpdateAction(dt)) {
                _actions.RemoveAt(i);
            }
        }
    }
}

/// <summary>
/// Moves an object from start to end along a spline shape over time. The path points are given in
/// the frame where (0,0) is the start and (1,0) the end; y bends the way sideways, in units of the
/// start-end distance. The object runs through the points at even speed per segment.
/// </summary>
public class MoveSplineAction
{
    private GameObject _obj;
    private List<Vector3> _points = new List<Vector3>();
    private float _time;
    private float _elapsed;

    public MoveSplineAction(GameObject obj, List<Vector3> path, Vector3 start, Vector3 end, float time)
    {
        _obj = obj;
        _time = time;

        Vector3 along = end - start;
        Vector3 side = new Vector3(-along.y, along.x, 0f);

        _points.Add(start);
        for (int i = 0; i < path.Count; i++) {
            _points.Add(start + along * path[i].x + side * path[i].y);
        }
        _points.Add(end);
    }

    /// <summary>Returns true once the object has arrived or was destroyed.</summary>
    public bool UpdateAction(float dt)
    {
        if (_obj == null) {
            return true;
        }

        _elapsed += dt;
        float t = Mathf.Clamp(_elapsed / _time, 0f, 1f) * (_points.Count - 1);
        int segment = Mathf.Min((int)t, _points.Count - 2);
        _obj.transform.position = Vector3.Lerp(_points[segment], _points[segment + 1], t - segment);

        return _elapsed >= _time;
    }
}
