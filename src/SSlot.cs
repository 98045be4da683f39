using UnityEngine;

/// <summary>
/// One cell of the board: holds its pipe and the step of a rabbit's free way, and is the board's
/// input. GameBoard.UpdateInput hands it world positions: a press on its chip starts a drag, the drag
/// points at the neighbour in the way the pointer went, and the release matches the two (or uses
/// the selected hammer on a tapped chip). With Swap2 selected, or in click-click mode, a tapped chip
/// stays selected until a second chip is pressed.
/// </summary>
public class SSlot : MonoBehaviour
{
    private const float RESHAFFLE_MOVE_TIME = 0.5f;

    [HideInInspector]
    public int X, Y;
    [HideInInspector]
    public SPipe Pipe;
    [HideInInspector]
    public SStep Step;

    private GameBoard Game
    {
        get { return Singleton<GameManager>.Instance.Game; }
    }

    public void InitSlot(int x, int y)
    {
        X = x;
        Y = y;
    }

    public void SetPipe(SPipe pipe, bool setPosition)
    {
        Pipe = pipe;
        if (pipe != null) {
            pipe.SetXY(X, Y, setPosition);
        }
    }

    public SPipe TakePipe()
    {
        SPipe pipe = Pipe;
        Pipe = null;
        return pipe;
    }

    public bool IsEmpty()
    {
        return Pipe == null;
    }

    /// <summary>
    /// Empties the cell a level lists, so its piece is the only one there.
    /// </summary>
    public void PrepareSlot(SSlotData data)
    {
        HideStep(0f);
        SPipe pipe = TakePipe();
        if (pipe != null) {
            pipe.PlayHideAnimation();
        }
    }

    public void InitSavedSlot(SSlotData data)
    {
        InitSlot(data.x, data.y);
    }

    /// <summary>
    /// Puts a new piece here; it pops in row by row from the top, as ClearBoard hides the old ones.
    /// </summary>
    public void AddPipeAfterReshaffle(EPipeType pType, int parameter, int color)
    {
        SPipe pipe = Game.CreatePipe(pType, parameter, color);
        SetPipe(pipe, true);
        pipe.transform.localScale = Vector3.zero;
        LeanTween.delayedCall(pipe.gameObject, (GameBoard.HEIGHT - Y) * Consts.RESHAFFLE_TIME, pipe.PlayAddAnimation);
    }

    /// <summary>
    /// Takes a chip of the reshuffled board and slides it here.
    /// </summary>
    public void SetPipeWithReshaffling(SPipe pipe)
    {
        SetPipe(pipe, false);
        Vector3 pos = Vector3.zero;
        GameBoard.PipePos(ref pos, X, Y);
        pos.z = pipe.transform.position.z;
        LeanTween.move(pipe.gameObject, pos, RESHAFFLE_MOVE_TIME).setEase(LeanTweenType.easeInOutSine);
    }

    /// <summary>
    /// Returns true when a step was newly put here.
    /// </summary>
    public bool ShowStep(float delay)
    {
        if (Step != null) {
            return false;
        }

        Step = Game.GetSStepFromPool().GetComponent<SStep>();
        Step.transform.SetParent(Game.SlotsContainer, false);
        Vector3 pos = Vector3.zero;
        GameBoard.SlotPos(ref pos, X, Y);
        // Between the slot and the pipes.
        pos.z = (GameBoard.SlotZ + GameBoard.PipeZ) / 2f;
        Step.transform.position = pos;
        Step.Show(delay);
        return true;
    }

    public void HideStep(float delay)
    {
        if (Step != null) {
            Step.Hide(delay);
            Step = null;
        }
    }

    /// <summary>
    /// The slot a drag from here points at: the neighbour on the board in the main direction the
    /// pointer went, once it has left this cell; null otherwise. With SLIDE_WITHOUT_MOUSE_UP the
    /// match is made as soon as the pointer gets there.
    /// </summary>
    public SSlot UpdateSlot(Vector2 worldPos)
    {
        SSlot slot = SlotAt(worldPos);
        if (slot == this) {
            return null;
        }

        if (slot != null && Consts.SLIDE_WITHOUT_MOUSE_UP && Game.SelectedBooster == null) {
            MatchWith(slot);
            return null;
        }

        return slot;
    }

    public void OnMouseDownByPosition(Vector2 worldPos, bool isFromUpdate)
    {
        GameBoard game = Game;
        SSlot selected = game.DragSlot;

        // A chip left selected by a tap: this press picks its partner, or drops it when pressed
        // again.
        if (selected != null) {
            if (isFromUpdate) {
                return;
            }
            if (selected != this) {
                selected.MatchWith(this);
            } else {
                game.ClearDragSlot(true);
            }
            return;
        }

        game.DragSlot = this;
        Pipe.SelectPipe();
    }

    public void OnMouseUpByPosition(Vector2 worldPos, SSlot highlighted)
    {
        GameBoard game = Game;
        // A wrong pair waits paused until GameBoard itself drops the drag.
        if (!game.IsPlay()) {
            return;
        }

        SSlot target = highlighted != null ? highlighted : SlotAt(worldPos);
        if (target != this) {
            MatchWith(target);
            return;
        }

        BoosterButton booster = game.SelectedBooster;
        if (booster != null && booster.BoosterType == EBoosterType.DestroySelected) {
            game.TryUseDestroySelectedBooster(this);
        } else if (game.ClickClick || (booster != null && booster.BoosterType == EBoosterType.Swap2)) {
            // Stays selected for the second chip. A tutorial pointing at this one chip goes on.
            if (booster != null && X == TutorPopup.NEEDED_A.x && Y == TutorPopup.NEEDED_A.y && TutorPopup.NEEDED_B.x < 0) {
                game.GetTutorPopup().HideCurrentPopup();
            }
            return;
        }

        game.ClearDragSlot(true);
    }

    /// <summary>
    /// Matches (or with Swap2 swaps) this drag slot's chip with the target's. While a tutorial
    /// forces a pair, only its slots count.
    /// </summary>
    private void MatchWith(SSlot target)
    {
        GameBoard game = Game;

        if (target != null) {
            BoardPos pos = new BoardPos(target.X, target.Y);
            if (TutorPopup.NEEDED_A.x < 0 || pos == TutorPopup.NEEDED_A || pos == TutorPopup.NEEDED_B) {
                game.TryMatch(target);
            }
        }

        game.UnhighlightHighlighted();
        // A right pair or a swap pauses the board, a wrong pair too until it drops the drag itself.
        if (game.IsPlay()) {
            game.ClearDragSlot(true);
        }
    }

    /// <summary>
    /// This slot while the point is in its cell, else its board neighbour in the point's main
    /// direction (null off the board's columns 1-5).
    /// </summary>
    private SSlot SlotAt(Vector2 worldPos)
    {
        BoardPos cell = GameBoard.SlotPosIn(worldPos);
        if (cell.x == X && cell.y == Y) {
            return this;
        }

        int dx = cell.x - X;
        int dy = cell.y - Y;
        BoardPos next = Mathf.Abs(dx) >= Mathf.Abs(dy) ? new BoardPos(X + (dx > 0 ? 1 : -1), Y) : new BoardPos(X, Y + (dy > 0 ? 1 : -1));
        return Game.IsSlotInBoard(next) ? Game.GetSlot(next) : null;
    }
}
