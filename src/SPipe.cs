/*
 * A base board piece that holds grid coordinates, type, parameter and color, plus LeanTween
 * animations for appearing, matching, hiding, falling into a slot and leaving the board. The
 * _active flag is cleared while the add, match and fall animations run, and the add and fall
 * animations set it again when they finish; callers read it through IsActive. Subclasses override
 * InitPipe and the animation and selection hooks, and OnPipeHided runs after a hide or removal
 * completes. Depth follows row: UpdateLayers sets z to GameBoard.PipeZ plus 0.01 per row.
 */
using System.Collections.Generic;
using UnityEngine;

public class SPipe : MonoBehaviour 
{
  protected const float               MIN_SCALE         = 0.0f;
  protected const float               MAX_SCALE         = 1.0f;
  protected const float               MATCH_SCALE       = 0.5f;
  protected const float               BOARD_SCALE_X     = 1.1f;
  protected const float               BOARD_SCALE_Y     = 0.8f;
  protected const float               FADE_ALPHA        = 1f;

  protected bool                      _active           = true;  
  protected bool                      _isMovable        = true;
  protected Vector3                   _newPos           = Vector3.zero;
  /// <summary>
  /// Every scale vector keeps z at 1, so tweens change only x and y.
  /// </summary>
  protected Vector3                   _minScale         = new Vector3 (MIN_SCALE, MIN_SCALE, 1f);
  protected Vector3                   _maxScale         = new Vector3 (MAX_SCALE, MAX_SCALE, 1f);
  protected Vector3                   _matchScale       = new Vector3 (MATCH_SCALE, MATCH_SCALE, 1f);
  protected Vector3                   _boardScale       = new Vector3 (BOARD_SCALE_X, BOARD_SCALE_Y, 1f);
  protected Color                     _color            = Color.white;
  protected bool                      _fallToHoles, _fallToHolesUp;
  protected bool                      _isFallFromBoard, _isFallFromBoardUp;

  public    EPipeType                 PipeType;
  public    int                       Param;
  public    int                       AColor;
  public    int                       X, Y;
  public    GameObject                Body;
            
  /// <summary>
  /// Set when the piece falls into a slot; InitPipe here does not reset it.
  /// </summary>
  [HideInInspector]
  public bool               Felt;

  private   SpriteRenderer            _spriteRenederer;
  private   Color                     _acolor;

  protected Vector3                   _oldPos;

  private void Awake()
  {
  }

  public virtual void InitPipe (int parameter, int color, bool onstart = false)
  {
    _active            = true;
    _fallToHoles       = false;
    _isFallFromBoard   = false;
    Param              = parameter;
    AColor             = color;
  }

  public virtual void SetValue(int param)
  {
    Param = param;
  }

  /// <summary>
  /// Here both setters only assign Param; subclasses can override them separately.
  /// </summary>
  public virtual void SetValueForce(int param)
  {
    Param = param;
  }
 
  public void SetXY(int x, int y, bool setPositionToo = false)
  {
    X = x;
    Y = y;
    if (setPositionToo) {
      // PipePos fills _newPos with the cell's world position. The object moves only when asked,
      // but its layer is always updated.
      GameBoard.PipePos (ref _newPos, X, Y);
      gameObject.transform.position = _newPos; 
    }
    UpdateLayers (Y);    
  }

  public virtual void PlayAddAnimation ()
  {
    UpdateLayers (Y);
    _active = false;
    transform.localScale = _minScale;
    // The piece stays inactive for PIPES_HIDE_TIME, until the grow finishes.
    LeanTween.scale (gameObject, _maxScale, Consts.PIPES_HIDE_TIME).setEase (LeanTweenType.easeOutBack).setOnComplete (() => { _active = true; });
  }

  public bool IsColoredPipe () {
    return PipeType == EPipeType.Colored;
  }

  public virtual void PlayMatchAnimation ()
  {
    _active = false;
    LeanTween.cancel (gameObject);
    // Shrinks to half size, then deactivates; _active is not set again here.
    LeanTween.scale (gameObject, _matchScale, Consts.MATCH_TIME).setOnComplete (() => { gameObject.SetActive(false); });
  }

  public virtual void PlayHideAnimation () 
  {
    LeanTween.cancel (gameObject);
    // OnPipeHided runs after the object is deactivated, which is where subclasses release
    // subscriptions.
    LeanTween.scale (gameObject, _minScale, Consts.PIPES_HIDE_TIME).setOnComplete (() => { 
      gameObject.SetActive(false);
      OnPipeHided();
    });
  }

  public bool IsActive()
  {
    return _active;
  }

  protected virtual void OnPipeHided() {

  }

  public void SetActivePipe (bool active)
  {
    _active = active;
  }

  public void FallPipe (SSlot slotTo) 
  {
    _active       = false;
    Felt          = true;
    // The slot is assigned at once, before the piece visually arrives.
    slotTo.SetPipe (this, false);
    Vector3 newPos  = Vector3.zero;
    GameBoard.PipePos (ref newPos, slotTo.X, slotTo.Y);
    UpdateLayers (slotTo.Y);
    Vector3 jellyPos  = newPos;
    // After the fall the piece bounces between its cell and a point JELLY_EFFECT_DY below it, then
    // is snapped exactly to the cell and made active.
    jellyPos.y       -= Consts.JELLY_EFFECT_DY;
    LeanTween.move (gameObject, newPos, Consts.PIPES_FALL_TIME).setOnComplete (() => {
      LeanTween.move (gameObject, jellyPos, Consts.JELLY_EFFECT_TIME / 2f).setLoopPingPong ().setLoopCount (2).setOnComplete (() => {
        transform.position  = newPos;
        _active             = true;
      });
    });
  }

  public void FallPipeUp (SSlot slotTo) 
  {
    _active       = false;
    Felt          = true;
    slotTo.SetPipe (this, false);
    Vector3 newPos  = Vector3.zero;
    GameBoard.PipePos (ref newPos, slotTo.X, slotTo.Y);
    UpdateLayers (slotTo.Y);
    Vector3 jellyPos  = newPos;
    // Same as FallPipe, but the bounce point is above the cell, for pieces falling upward.
    jellyPos.y       += Consts.JELLY_EFFECT_DY;
    LeanTween.move (gameObject, newPos, Consts.PIPES_FALL_TIME).setOnComplete (() => {
      LeanTween.move (gameObject, jellyPos, Consts.JELLY_EFFECT_TIME / 2f).setLoopPingPong ().setLoopCount (2).setOnComplete (() => {
        transform.position  = newPos;
        _active             = true;
      });
    });
  }
  
  public virtual void PlayFieldAnimation (float delay)
  {
    // After the delay Body widens to (1.1, 0.8) over 0.1 s, then returns to (1,1,1) over 0.1 s.
    LeanTween.scale (Body, _boardScale, 0.1f).setDelay (delay).setEase (LeanTweenType.easeInOutSine).setOnComplete (() => {
      LeanTween.scale (Body, _maxScale, 0.1f).setEase (LeanTweenType.easeInOutSine);
    });
  }

  private void ScalePhaseB()
  {

  }

  public virtual void SelectPipe()
  {}

  public virtual void UnselectPipe()
  {}

  public virtual void UnselectPipeForce() 
  {}
  
  public bool IsMovable ()
  {
    return _isMovable;
  }

  public bool IsFallToHole ()
  {
    return _fallToHoles;
  }
  
  public bool IsFallFromBoard()
  {
    return _isFallFromBoard;
  }

  public bool IsFallToHoleUp ()
  {
    return _fallToHolesUp;
  }

  public bool IsFallFromBoardUp()
  {
    return _isFallFromBoardUp;
  }

  public virtual void PlayRemoveFromBoardAnimation()
  {
    LeanTween.cancel (Body);
    LeanTween.cancel (gameObject);
    Vector3 newPos      = transform.position;
    // The piece drops by 1.5 piece sizes while fading out over the same time.
    newPos.y           -= Consts.PIPE_SIZE * 1.5f;
    ChangeAlpha (1f, 0f, Consts.PIPES_FALL_TIME);
    LeanTween.move (gameObject, newPos, Consts.PIPES_FALL_TIME).setOnComplete (() => { OnPipeHided (); this.gameObject.SetActive(false); });

    if (this.PipeType == EPipeType.Blocker) {
      // Blockers with AColor 1 or 2 count toward one achievement and AColor 0 toward another;
      // other colors and types count toward neither.
      if (AColor == 1 || AColor == 2)     Singleton<GameManager>.Instance.Achievements.IncrementAchievement ("ACHIEVEMENT_ID_PLACEHOLDER_1", 1);
      else if (AColor == 0)               Singleton<GameManager>.Instance.Achievements.IncrementAchievement ("ACHIEVEMENT_ID_PLACEHOLDER_2", 1);
    }
  }

  public virtual void PlayRemoveFromBoardAnimationUp()
  {
    LeanTween.cancel (Body);
    LeanTween.cancel (gameObject);
    Vector3 newPos      = transform.position;
    newPos.y           += Consts.PIPE_SIZE * 1.5f;
    ChangeAlpha (1f, 0f, Consts.PIPES_FALL_TIME);
    LeanTween.move (gameObject, newPos, Consts.PIPES_FALL_TIME).setOnComplete (() => {OnPipeHided(); this.gameObject.SetActive(false);});
    // Unlike the downward version, this increments an achievement for every piece type.
    Singleton<GameManager>.Instance.Achievements.IncrementAchievement ("ACHIEVEMENT_ID_PLACEHOLDER_3", 1);
  }

  protected virtual void ChangeAlpha (float from, float to, float atime) 
  {
    // The SpriteRenderer is looked up on Body at first use and then cached.
    if (_spriteRenederer == null) _spriteRenederer = Body.GetComponent<SpriteRenderer>();
    LeanTween.value (gameObject, from, to, atime).setOnUpdate ((float val) => {
      // The current color is read on every update, so only alpha changes and any RGB set elsewhere
      // is kept.
      _acolor = _spriteRenederer.color;
      _acolor.a = val;
      _spriteRenederer.color = _acolor;
    });
  }

  protected virtual void ChangeAlphaForce (float alpha)
  {
    if (_spriteRenederer == null) _spriteRenederer = Body.GetComponent<SpriteRenderer>();
    _acolor = _spriteRenederer.color;
    _acolor.a = alpha;
    _spriteRenederer.color = _acolor;
  }

  public void UpdateLayers (int row) {
    _newPos = transform.localPosition;
    // E.g. row 3 gives PipeZ + 0.03, so each row down sits 0.01 further along z.
    _newPos.z = GameBoard.PipeZ + 0.01f * row;
    transform.localPosition = _newPos;
  }

  public void SetTopLayer() {
    // Row 0 gives the smallest z offset, PipeZ itself.
    UpdateLayers (0);
  }

  private void GetChildRecursive (Transform transf, ref List<Transform> list) 
  {
    List<Transform>   chList  = new List<Transform>();
    if (!transf)      return;
    // Appends every descendant depth-first: each child, then that child's own children, before the
    // next sibling.
    foreach (Transform t in transf) {
      list.Add (t);
      GetChildRecursive (t, ref list);
    }
  }
} 
