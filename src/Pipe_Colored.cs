/*
 * A colored board piece that plays a looping squash-and-stretch on Body while selected, a
 * trembling shrink-and-burst when matched, and a collapse when it turns universal. The _selected
 * flag gates the inherited board-wide field pulse, so a selected piece keeps its own loop. Each
 * state change first cancels the tweens on Body, and on the root object where the piece is moved
 * or hidden, so a new animation does not run against a leftover one.
 */
using System;
using UnityEngine;

public class Pipe_Colored : SPipe
{
  /// <summary>
  /// These constants hide SPipe's MIN_SCALE and MAX_SCALE in this class, so the selection loop runs
  /// between 0.9 and 1.1, while the inherited _minScale and _maxScale vectors still use SPipe's
  /// values of 0 and 1.
  /// </summary>
  private const float                   SELECTION_SPEED    = 0.2f;
  private const float                   UNSELECTION_SPEED  = 0.1f;
  private const float                   MAX_SCALE          = 1.1f;
  private const float                   TREMBLING_SCALE    = 1.2f;
  private const float                   TREMBLING_POWER    = 0.02f;
  private const float                   MIN_SCALE          = 0.9f;
  
  public    GameObject                  ExplodeEffect;

  private   bool                        _selected;  
  private   Vector3                     _centerPos;
  private   Vector3                     _newLocalPos;
  /// <summary>
  /// Body is tweened to this during the match tremble; z stays at 1 so only x and y grow.
  /// </summary>
  private   Vector3                     _tramblingScale    = new Vector3 (TREMBLING_SCALE, TREMBLING_SCALE, 1f);

  public Pipe_Colored() {}

  public override void InitPipe (int parameter, int color, bool onstart = false)
  {
    _active = true;
    SetValueForce (parameter);
    // Resets Body to scale one at once, so no selection loop left over from earlier use survives.
    UnselectPipeForce ();
  }

  public override void PlayAddAnimation ()
  {
    // _minScale comes from SPipe and is (0,0,1), so the piece grows from nothing to full size in
    // 0.25 s.
    transform.localScale = _minScale;
    LeanTween.scale (gameObject, _maxScale, 0.25f);
  }

  public void PlayAddAnimationDelayed (float delay)
  {
    // The scale is zeroed immediately, so the piece stays invisible for the whole delay before
    // growing.
    transform.localScale = new Vector3(0f, 0f, 1f);
    LeanTween.scale(gameObject, _maxScale, 0.25f).setDelay(delay);
  }

  public override void SelectPipe()
  {
    _selected = true;
    LeanTween.cancel (Body);
    // ScalePhaseA and ScalePhaseB start each other on completion, so the loop runs until a
    // LeanTween.cancel on Body stops it.
    ScalePhaseA ();
  }

  private void ScalePhaseA()
  {
    LeanTween.scale (Body, new Vector3 (MIN_SCALE, MAX_SCALE, 1f), SELECTION_SPEED).setEase (LeanTweenType.easeInOutSine).setOnComplete (() => {ScalePhaseB ();});
  }

  private void ScalePhaseB()
  {
    LeanTween.scale (Body, new Vector3 (MAX_SCALE, MIN_SCALE, 1f), SELECTION_SPEED).setEase (LeanTweenType.easeInOutSine).setOnComplete (() => {ScalePhaseA ();});
  }

  public override void UnselectPipe()
  {
    _selected = false;
    LeanTween.cancel (Body);
    // Eases Body back to (1,1,1) over 0.1 s instead of snapping, unlike UnselectPipeForce.
    LeanTween.scale (Body, _maxScale, UNSELECTION_SPEED);
  }

  public override void UnselectPipeForce() 
  {
    _selected = false;
    LeanTween.cancel (Body);
    Body.transform.localScale = Vector3.one;
  }

  public override void PlayMatchAnimation ()
  {
    _active = false;
    _selected = false;
    LeanTween.cancel (Body);
    LeanTween.cancel(gameObject);

    // The start position is stored so each jitter frame is an offset from the original spot and
    // does not drift.
    _centerPos = transform.localPosition;
    // The piece is moved 0.5 lower on z for the whole match animation.
    float zPos = transform.localPosition.z - 0.5f;

    LeanTween.scale(Body, _tramblingScale, Consts.MATCH_TIME);
    LeanTween.value (gameObject, 0f, 1f, Consts.MATCH_TIME).setOnUpdate((float val) => { 
      // Each update takes a new random offset within radius 0.02, so x and y jitter around
      // _centerPos while z is held at zPos.
      _newLocalPos = UnityEngine.Random.insideUnitSphere * TREMBLING_POWER;
      _newLocalPos.x += _centerPos.x;
      _newLocalPos.y += _centerPos.y;
      _newLocalPos.z = zPos;
      // At the end the piece is hidden and, if a prefab is set, an explosion is spawned under the
      // same parent at the piece's world position and destroyed after 3 s.
      this.transform.localPosition = _newLocalPos; }).setOnComplete(() => { this.gameObject.SetActive(false);
        if (this.ExplodeEffect != null) {
          var go = Instantiate(ExplodeEffect, this.gameObject.transform.parent);
          go.transform.position = this.gameObject.transform.position;
          Destroy(go, 3f);
        }
      });
  }
 
  public override void PlayFieldAnimation (float delay)
  {
    // A selected piece skips the pulse, because scaling Body here would cut into its selection
    // loop.
    if (!_selected) {
      base.PlayFieldAnimation (delay);
    }
  }

  public void MutateToUniversal()
  {
    _selected = false;
    LeanTween.cancel(Body);
    LeanTween.cancel(gameObject);
    // Body collapses to zero over 0.2 s and the piece is then deactivated; the tweens on both
    // objects are cancelled first so no selection loop or tremble continues.
    LeanTween.scale(Body, new Vector3(0f, 0f, 1f), SELECTION_SPEED).setOnComplete (() => {
      gameObject.SetActive (false);
    });
  }
}
