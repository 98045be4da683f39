/*
 * Plays a peek-out animation for a map decoration while its renderer is visible to a camera. Awake
 * records the resting position and scale, then puts the object in its hidden pose: half scale,
 * offset by HideDelta. Becoming visible schedules the first show after 0.5 to 2 seconds. Each show
 * is a timed set of LeanTween moves, scales and Z rotations that returns to the hidden pose after
 * 7.8 seconds. If the object is still visible then, the next show is scheduled after 3 to 10
 * seconds. Becoming invisible resets the pose and cancels all tweens and pending invokes.
 */
using System;
using UnityEngine;

public class MapHidingBunnie : MonoBehaviour
{
    /// <summary>
    /// Set by the visibility callbacks; the end-of-sequence callback reads it to decide whether to
    /// loop.
    /// </summary>
    private bool _visible;

    public Vector3 HideDelta;

    private Vector3 _startPosition;
    private Vector3 _startScale;

    private BunnieState _state;


    private void Awake()
    {
        _startPosition = transform.localPosition;
        _startScale = transform.localScale;

        InitRabbit();
    }

    private void InitRabbit()
    {   
        transform.localScale = _startScale / 2;
        transform.localPosition = _startPosition + HideDelta;
        _state = BunnieState.Hiding;
    }

    private void PlayShowAnimation()
    {
        // Every show starts from the hidden pose, so the rise toward _startPosition always covers
        // the full HideDelta distance.
        InitRabbit();

        _state = BunnieState.Showing;

        // Rises over 0 to 0.7 s, and the scale grows back to full over 0.3 to 0.5 s, partway
        // through the rise.
        LeanTween.moveLocal(
            gameObject,
            _startPosition,
            0.7f
        ).setEase(
            LeanTweenType.easeInOutBack
        );
        LeanTween.scale(
            gameObject,
            _startScale,
            0.2f
        ).setDelay(
            0.3f
        );

        // Tilts to -8 degrees from 0.3 s to 3.3 s, then to +8 degrees from 3.8 s to 6.8 s, before
        // the retreat starts.
        LeanTween.rotateZ(
            gameObject, 
            -8.0f, 
            3f
        ).setDelay(
            0.3f
        ).setEase(
            LeanTweenType.easeOutBack
        );
        LeanTween.rotateZ(
            gameObject, 
            8.0f, 
            3f
        ).setDelay(
            3.8f
        ).setEase(
            LeanTweenType.easeInBack
        );

        // Retreats over 7.3 to 8.0 s, and the scale shrinks back to half over 7.6 to 7.8 s.
        LeanTween.moveLocal(
            gameObject,
            _startPosition + HideDelta,
            0.7f
        ).setDelay(
            7.3f
        ).setEase(
            LeanTweenType.easeInOutBack
        );
        LeanTween.scale(
            gameObject,
            _startScale / 2,
            0.2f
        ).setDelay(
            7.6f
        );

        // Fires at 7.8 s. The next show is at least 3 s away, so the retreat finishes before the
        // next InitRabbit runs.
        LeanTween.delayedCall(
            gameObject, 
            7.8f, 
            () => 
            {
                _state = BunnieState.Hiding;

                if (_visible)
                {
                    Invoke("PlayShowAnimation", GetDelay());
                }
            }
        ); 
    }

    /// <summary>
    /// True gives the short delay used when the object first becomes visible; false gives the
    /// longer pause between repeat shows.
    /// </summary>
    private float GetDelay(bool justAwailable = false)
    {
        if (justAwailable)
        {
            return UnityEngine.Random.Range(0.5f, 2.0f);
        }
        else
        {
            return UnityEngine.Random.Range(3f, 10f);
        }
    }

    private void OnBecameVisible()
    {
        _visible = true;

        Invoke("PlayShowAnimation", GetDelay(true));
    }

    private void OnBecameInvisible()
    {
        _visible = false;

        InitRabbit();

        // The delayedCall is registered on this gameObject, so this cancel also drops the pending
        // end-of-show callback and stops the loop.
        LeanTween.cancel(gameObject);
        CancelInvoke("PlayShowAnimation");
    }

    private enum BunnieState
    {
        Hiding,
        Showing
    }
}
