/*
 * A rabbit piece that hops along a row to a target slot. RunToSlot stores the source and target
 * slots, takes the target slot unless it holds a keyhole or bunny hole, and starts
 * RabbitRunCoroutine. That coroutine sets a jump count on the animator and waits until
 * RabbitController counts it down to zero or _inRunning is cleared. On reaching a keyhole it uses
 * the hole and creates a new rabbit there; on a bunny hole it creates a new rabbit that shrinks
 * and is teleported. In both cases the running rabbit's AGameObject is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pipe_Key : SPipe
{
  public  GameObject                    AGameObject;
  public  Animator                      AAnimator;

  private bool                          _isKeyhole, _isBunnyhole;
  private SSlot                         _slotB, _slotA;
  private bool                          _inRunning;
  private bool                          _runningWasSkipped;

  public Pipe_Key() {}

  public override void InitPipe (int parameter, int color, bool onstart = false)
  {
    _inRunning           = false;
    _runningWasSkipped   = false;
    _active              = true;
    _slotA               = null;
    _slotB               = null;
    SetValueForce(parameter);
    AAnimator.SetInteger ("JumpCounter", 0);
    AAnimator.Play ("StartPose");
  }

  public void InitPipeWithoutAnimation()
  {
    _inRunning = false;
    _runningWasSkipped = false;
    _active = true;
    _slotA = null;
    _slotB = null;
    // Param is set to -1 and no StartPose is played, so the caller chooses the pose of the new
    // rabbit.
    Param = -1;
    AAnimator.SetInteger("JumpCounter", 0);
  }


  public EPipeType RunToSlot (SSlot slotA, SSlot slotB)
  {
    _inRunning              = true;
    _runningWasSkipped      = false;
    // Read before SetPipe so the check sees the slot's current occupant and not this rabbit.
    SPipe pipeB             = slotB.Pipe;
    bool pipeExists         = pipeB != null;
    _slotA                  = slotA;
    _slotB                  = slotB;
    _isKeyhole              = pipeExists && pipeB.PipeType == EPipeType.KeyHole;
    _isBunnyhole            = pipeExists && pipeB.PipeType == EPipeType.BunnyHole;
    if (!_isKeyhole && !_isBunnyhole) {
      // A hole slot keeps its hole piece until arrival, when the coroutine takes it out.
      slotB.SetPipe (this, false);
    }
    LeanTween.cancel (AGameObject);
    // Started by name so the StopCoroutine("RabbitRunCoroutine") calls elsewhere can halt it.
    StartCoroutine ("RabbitRunCoroutine");
    if (_isKeyhole)   return EPipeType.KeyHole;
    if (_isBunnyhole) return EPipeType.BunnyHole;
    return EPipeType.None;
  }

  public IEnumerator RabbitRunCoroutine()
  {
    int jumpsCount = 6;
    // In Endless mode, heading for a keyhole spends one carrot, matching the increment made when
    // Pipe_Keyhole is initialised.
    if (GameBoard.GameType == EGameType.Endless && _isKeyhole) {
      Singleton<GameManager>.Instance.Player.EndlessCarrotsCount--;
    }
    AAnimator.SetInteger ("JumpCounter", jumpsCount);
    AAnimator.SetTrigger ("Jump");

    // Ends when the animator's counter reaches zero or SkipRunning clears _inRunning; a skipped
    // run still goes on to the hole handling below.
    while (AAnimator.GetInteger ("JumpCounter") > 0 && _inRunning) {
      yield return null;
    }
    _inRunning = false;
    if (_isKeyhole)     UseKeyOnKeyhole ();
    else if (_isBunnyhole)   UseKeyOnBunnyhole ();
    yield return null;
  }

  private void UseKeyOnKeyhole ()
  {
    StopCoroutine ("RabbitRunCoroutine");
    AAnimator.SetInteger ("JumpCounter", 0);
    // The cast holds because _isKeyhole confirmed the target slot's piece type.
    Pipe_Keyhole pKeyhole = (Pipe_Keyhole)_slotB.TakePipe ();
    pKeyhole.PlayUseAnimation ();
    // The source slot is cleared only now, so it stays taken during the whole run.
    _slotA.Pipe = null;
    _slotA      = null;
    // The new rabbit keeps this rabbit's y and z, with x moved to the target slot's x.
    Vector3 pos = transform.position;
    pos.x       = _slotB.transform.position.x;
    Pipe_Key pk = (Pipe_Key)Singleton<GameManager>.Instance.Game.CreatePipe (EPipeType.Key, -1, -1);
    pk.InitPipeWithoutAnimation();
    pk.UpdateLayers(Y);
    pk.transform.position = pos;
    // Leveled: the new rabbit stays in the target slot and plays its joy animation. Otherwise the
    // slot is freed, the new rabbit runs off screen, and points are added at the slot's position.
    if (GameBoard.GameType == EGameType.Leveled) {
      _slotB.Pipe = pk;
      pk.AAnimator.Play("Rabbit_Joy_2");
    } else {
      _slotB.Pipe = null;
      pk.StartCoroutine("RunOutOfScreenCoroutine");
      Singleton<GameManager>.Instance.Game.AddResource (Consts.POINTS_FOR_RABBITS_RUN, EPipeType.Colored, 0, _slotB.transform.position);
    }
    _slotB      = null;
    // Only the visual child is destroyed; this component's root object stays.
    Destroy (AGameObject);
  }

  private void UseKeyOnBunnyhole ()
  {
    StopCoroutine ("RabbitRunCoroutine");
    AAnimator.SetInteger ("JumpCounter", 0);
    AAnimator.Play("Rabbit_Idle2");
    _oldPos                 = transform.position;
    _oldPos.x               = _slotB.transform.position.x;
    Pipe_Key pk             = (Pipe_Key)Singleton<GameManager>.Instance.Game.CreatePipe (EPipeType.Key, -1, -1);
    pk.InitPipeWithoutAnimation();
    pk.UpdateLayers(Y);
    pk.transform.position   = _oldPos;
    Pipe_Bunnyhole bh       = null;
    bh                      = (Pipe_Bunnyhole)_slotB.TakePipe ();
    // The bunny hole's AColor minus one is passed as the teleport target index.
    int teleportTo          = bh.AColor - 1;
    bh.PlayUseAnimationIn ();
    // The source slot is handed to the new rabbit, which frees it only after its shrink finishes.
    pk.ToHole(teleportTo, _slotA);
    Destroy (AGameObject);
  }

  public void ToHole (int teleportTo, SSlot a)
  {
    // Shrinks the visual to zero over 0.25 s, then teleports the rabbit and frees slot a.
    LeanTween.scale (AGameObject, _minScale, 0.25f).setOnComplete (() => {
      Singleton<GameManager>.Instance.Game.TeleportateBunny (this, teleportTo);
      a.Pipe = null;
    });
  }

  public void PlayAppearAnimation ()
  {
    AAnimator.Play ("StartPose");
    // The visual is parked at z 20 for 0.02 s, then its z is restored and it grows from zero to
    // full size over 0.25 s.
    _oldPos = AGameObject.transform.localPosition;
    float zvalue = _oldPos.z;
    _oldPos.z = 20f;
    AGameObject.transform.localPosition = _oldPos;
    _oldPos.z = zvalue;
    LeanTween.delayedCall(AGameObject, 0.02f, () => {
      AGameObject.transform.localScale = _minScale;
      AGameObject.transform.localPosition = _oldPos;
      LeanTween.scale (AGameObject, Vector3.one, 0.25f); 
    });


  }

  public override void PlayHideAnimation() 
  {
    LeanTween.cancel (AGameObject);
    // Stopping the run means the arrival handlers cannot fire for a rabbit that is being hidden.
    // Unlike the base version, completion destroys AGameObject rather than deactivating the piece,
    // and OnPipeHided is not called.
    StopCoroutine ("RabbitRunCoroutine");
    _slotA = null;
    _slotB = null;
    LeanTween.cancel(gameObject);
    LeanTween.scale(gameObject, _minScale, Consts.PIPES_HIDE_TIME).setOnComplete(() => { 
      Destroy (AGameObject);
    });
  }

  public void SkipRunning()
  {
    _inRunning            = false;
    _runningWasSkipped    = true;
  }

  public IEnumerator RunOutOfScreenCoroutine()
  {
    int jumpsCount = 3;
    AAnimator.SetInteger ("JumpCounter", jumpsCount);
    AAnimator.SetTrigger ("Jump");

    // There is no _inRunning check here, so SkipRunning does not cut this run short.
    while (AAnimator.GetInteger ("JumpCounter") > 0) {
      yield return null;
    }
    _inRunning = false;
    // The visual is destroyed 0.1 s after the last jump ends.
    Destroy (AGameObject, 0.1f);
    yield return null;
  }

  public IEnumerator RunInToScreenCoroutine()
  {
    int jumpsCount = 3;
    // Before the three jumps start, the rabbit is placed three columns left of its X on row Y.
    GameBoard.PipePos (ref _newPos, X - jumpsCount, Y);
    transform.position = _newPos;
    AAnimator.SetInteger ("JumpCounter", jumpsCount);
    AAnimator.SetTrigger ("Jump");

    while (AAnimator.GetInteger ("JumpCounter") > 0) {
      yield return null;
    }
    _inRunning = false;
    yield return null;
  }

  public void RunInToScreen ()
  {
    StartCoroutine ("RunInToScreenCoroutine");
  }

  public bool IsInRunning ()
  {
    return _inRunning;
  }

}
