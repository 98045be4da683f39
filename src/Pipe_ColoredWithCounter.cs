/*
 * A colored piece with a countdown: every turn event lowers Counter by one, shows the new number
 * on VisualCounter with a pop, and raises the bomb-blow event once it reaches zero. InitPipe
 * subscribes to the turn event and OnPipeHided unsubscribes. Countdowns from all instances share a
 * static counter that staggers them, so simultaneous ticks play one after another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pipe_ColoredWithCounter : Pipe_Colored
{
  private bool _destroying;
  /// <summary>
  /// Count of countdowns across all instances that are waiting or have just started; a new one
  /// waits 0.2 s per entry, e.g. the third concurrent one waits 0.6 s.
  /// </summary>
  private static int _effectsCounter = 0;
  /// <summary>
  /// Countdowns of this instance still inside their wait, kept so OnDisable can take them back out
  /// of the shared count.
  /// </summary>
  private int _waitingCountdowns;

  public int Counter;
  public MapLevelNumber VisualCounter;

  private Vector3 _counterStartScale;

  public override void InitPipe (int parameter, int color, bool onstart = false)
  {
    base.InitPipe (parameter, color, onstart);
    _destroying = false;
    EventManager.OnTurnWasMadeEvent += OnTurnWasMade;
    Counter = 5;
    // Zero means the counter object's own scale has not yet been read; the first tick captures it.
    _counterStartScale = Vector3.zero;
    VisualCounter.InitNumber (Counter);
  }

  public override void PlayMatchAnimation ()
  {
    base.PlayMatchAnimation ();
    // Once matched, later turn events no longer lower the counter.
    _destroying = true;
  }
 
  protected override void OnPipeHided ()
  {
    EventManager.OnTurnWasMadeEvent -= OnTurnWasMade;
  }

  private void OnTurnWasMade (EventData e)
  {
    if (!_destroying) {
      DecreaseCounter ();
    }
  }

  private void DecreaseCounter ()
  {
    StartCoroutine (DecreaseCounterCo ());
  }

  private IEnumerator DecreaseCounterCo ()
  {
    _effectsCounter++;
    _waitingCountdowns++;
    float speed = 0.2f;
    float delay = _effectsCounter * 0.2f;
    yield return new WaitForSeconds (delay);
    _waitingCountdowns--;
    GameObject counterObj = VisualCounter.transform.parent.gameObject;
    if (_counterStartScale == Vector3.zero) {
      _counterStartScale = counterObj.transform.localScale;
    }
    // The scale is reset before each pop so overlapping pops start from the original size rather
    // than compounding.
    counterObj.transform.localScale = _counterStartScale;
    // Clamped at zero; while the piece is not being destroyed, every later tick pops again and
    // CheckBomb raises the event again.
    Counter = Mathf.Max (0, Counter - 1);
    VisualCounter.UpdateNumber (Counter);
    LeanTween.scale (counterObj, _counterStartScale * 1.5f, speed).setEase (LeanTweenType.easeOutSine).setOnComplete (() => {
      LeanTween.scale (counterObj, _counterStartScale, speed).setEase (LeanTweenType.easeInSine).setOnComplete (() => {CheckBomb();});
    });
    // The shared count drops as soon as the pop starts, not when it finishes.
    _effectsCounter--;
  }

  private void OnDisable ()
  {
    // Countdowns stopped while waiting leave the shared stagger too.
    _effectsCounter -= _waitingCountdowns;
    _waitingCountdowns = 0;
  }

  private void CheckBomb()
  {
    if (Counter == 0) {
      EventData eData        = new EventData ("OnChipBombCounterBlow");
      eData.Data["Chip"]     = this;
      Singleton<GameManager>.Instance.EventManager.CallOnChipBombCounterBlow (eData);
    }
  }
}
