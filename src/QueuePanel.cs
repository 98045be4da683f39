/*
 * Shows the next pair of pipe colours from an integer queue that is consumed two entries at a
 * time. LoadPanel seeds the queue from level data, AddNewToQueue tops it up with one generated
 * move (its x and y as two colours), and ShowNext moves the front two into the visible Pipes,
 * optionally playing a highlight animation. Tutorials can rebuild the queue from board slots. The
 * panel also plays multiplier popups and universal-pipe spline effects on an event, running the
 * spline motion through a ZActionWorker that Update advances every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QueuePanel : MonoBehaviour
{
    [HideInInspector]
    public BoardPos LastAdded;
    /// <summary>
    /// Static flag set only while the highlight animation is in progress.
    /// </summary>
    public static Boolean QueueHighlighted = false;

    public const Single PIPES_SCALE = 0.9f;

    public List<SequencePipe> Pipes;
    public List<SequencePipe> PipesNext;
    
    private Vector3 _scale_one = Vector3.one;
    private Vector3 _scale_max = new Vector3(1.5f, 1.5f, 1f);

    private Canvas _canvas;
    private List<Int32> _queue = new List<Int32>();

    private RectTransform ATransform;

    /// <summary>
    /// Captured in Start and restored at each ShowNext, so a highlight tween that was interrupted
    /// does not leave the panel displaced.
    /// </summary>
    private Vector3 _realPos;

    public GameObject AddingUniversalPipeEffect;
    public GameObject X2PopupPrefab;

    private ZActionWorker _worker;

    void Awake() {
        ATransform = GetComponent<RectTransform>();

        LastAdded = new BoardPos(-1, -1);
        // Assumes PipesNext has at least two entries.
        for (Int32 i = 0; i < 2; i++) {
            PipesNext[i].gameObject.SetActive(false);
        }
        _canvas = gameObject.GetComponent<Canvas>();
        _worker = new ZActionWorker();
        EventManager.OnShowAddUniversalPipeEffect += OnShowAddUniversalPipeEffect;
    }
    
    void OnDestroy() {
        EventManager.OnShowAddUniversalPipeEffect -= OnShowAddUniversalPipeEffect;
    }

    void Start() {
        _realPos = ATransform.anchoredPosition;
    }
        

    public void ClearPairAtStart() {
        for (Int32 i = 0; i < 2; i++) {
            Pipes[i].gameObject.SetActive(false);
            PipesNext[i].gameObject.SetActive(false);
        }
    }

    public IEnumerator ShowNext(Boolean force, Boolean wrongTutor = false) {
        ATransform.anchoredPosition = _realPos;

        QueueHighlighted = false;
        // The wrong-match tutorial skips both topping up and consuming, so the current pair stays
        // on show.
        if (!wrongTutor) {
            AddNewToQueue(false);
        }
        
        if (!wrongTutor) {
            for (Int32 i = 0; i < 2; i++) {
                // Each pass shows and removes the front entry, so Pipes[0] gets the first colour
                // and Pipes[1] the second; AddNewToQueue has just made sure at least two entries
                // exist.
                Pipes[i].UpdateType(this._queue[0], force);
                _queue.RemoveAt(0);
            }
        }

        // Raises the panel above other canvases, moves it to world point (0, 9.5) at 1.5x scale,
        // holds it for 1 s, then returns it; the flag clears once the return tween starts, not
        // when it ends.
        if (GameBoard.GameType == EGameType.Leveled && GameManager.Instance.Player.HighlightQueue){
            QueueHighlighted = true;
            _canvas.sortingOrder = 1;
            Vector2 oldPos = ATransform.anchoredPosition;
            Vector2 newPos = ATransform.parent.InverseTransformPoint(new Vector3(0, 9.5f, 0));
            LeanTween.value(this.gameObject, oldPos, newPos, 0.5f).setEase(LeanTweenType.easeInOutBack)
                    .setOnUpdate(delegate (Vector3 val) {
                        ATransform.anchoredPosition = val;
                    });
            LeanTween.scale(this.gameObject, _scale_max, 0.25f);
            yield return new WaitForSeconds(1);
            LeanTween.scale(this.gameObject, _scale_one, 0.25f).setOnComplete(delegate () {
                _canvas.sortingOrder = -1;
            });

            LeanTween.value(this.gameObject, newPos, oldPos, 0.5f).setEase(LeanTweenType.easeInOutBack)
                    .setOnUpdate(delegate (Vector3 val) {
                        ATransform.anchoredPosition = val;
                    });
            QueueHighlighted = false;
        }
        yield return null;
    }

    public IEnumerator LoadPanel(LevelData levelData) {
        _queue.Clear();
        for (Int32 i = 0; i < levelData.Queue.Count; i++) {
            _queue.Add(levelData.Queue[i]);
        }
        // Unlike the ScriptableLevelData overload, this one also shows the first pair.
        AddNewToQueue(true);
        yield return StartCoroutine(ShowNext(true));
    }

    private void AddNewToQueue(Boolean atStart) {
        // The bound shrinks as entries are added, so at most one pair is added: from an empty
        // queue, i=0 adds two entries, then 1 < 0 ends the loop; with one entry, the count reaches
        // 3 and the loop stops; with two or more, nothing is added.
        for (Int32 i = 0; i < 2 -_queue.Count; i++) {
            LastAdded = GameManager.Instance.Game.GenerateNextMove(atStart);
            _queue.Add(LastAdded.x);
            _queue.Add(LastAdded.y);
        }
    }

    public IEnumerator LoadPanel(ScriptableLevelData levelData) {
        _queue.Clear();
        for (Int32 i = 0; i < levelData.Queue.Count; i++) {
            _queue.Add(levelData.Queue[i]);
        }
        AddNewToQueue(true);
        yield return null;
    }

    public List<Int32> GetStateToSave() {
        List<Int32> state = new List<Int32>();
        for (Int32 i = 0; i < 2; i++) {
            // Only the two colours on show are saved, not the rest of the queue.
            state.Add(Pipes[i].AColor);
        }
        return state;
    }

    public void AdjustQueueForForcingTutorial(GameBoard board, String id, List<BoardPos> poses) {
        if (id != "WRONG_MATCH_TUTOR") {
            Boolean needReverse = false;
            if (id == "LEVEL_2_TUTOR") {
                needReverse = true;
            }
            this._queue.Clear();
            // Positions are read in pairs and an odd trailing one is ignored; a pair with a
            // missing or non-coloured pipe is logged and skipped, and LEVEL_2_TUTOR adds each
            // pair's colours in reverse.
            for (Int32 i = 0; i < poses.Count / 2; i++) {
                SSlot s = board.GetSlot(poses[i * 2]);
                SSlot s2 = board.GetSlot(poses[i * 2 + 1]);
                if (s.Pipe == null || s2.Pipe == null || s.Pipe.PipeType != EPipeType.Colored || s2.Pipe.PipeType != EPipeType.Colored) {
                    Debug.LogError("NOT COLORED PIPES! CAN'T ADD TO QUEUE!");
                }
                else {
                    if (needReverse) {
                        this._queue.Add(s2.Pipe.AColor);
                        this._queue.Add(s.Pipe.AColor);
                    }
                    else {
                        this._queue.Add(s.Pipe.AColor);
                        this._queue.Add(s2.Pipe.AColor);
                    }
                }
            }
            AddNewToQueue(true);
            StartCoroutine(ShowNext(true));
        }
        else {
            // Shows the pair again without consuming or generating anything.
            StartCoroutine(ShowNext(true, true));
        }
    }

    public void AddPipesToQueueAtTheBeginning(Int32 acolorA, Int32 acolorB) {
        // Inserting B after A leaves B first: [3,4] with A=1 and B=2 becomes [2,1,3,4], so the
        // next pair shows B then A.
        _queue.Insert(0, acolorA);
        _queue.Insert(0, acolorB);
    }

    private void OnShowAddUniversalPipeEffect(EventData e) {
        Vector3 ourCellPoint = new Vector3((Single)e.Data["x1"], (Single)e.Data["y1"], 0);

        // The popup fades in for 0.2 s, waits POINTS_RASE_TIME - 0.55 s, fades out for 0.5 s and
        // is destroyed, while rising 130 units over POINTS_RASE_TIME.
        if (e.Data.ContainsKey("2x")) {
            var popup = Instantiate(X2PopupPrefab, Vector3.zero, Quaternion.identity);
            var text = popup.transform.Find("Text").GetComponent<Text>();
            text.text = "X" + ((Int32)e.Data["2x"]);
            popup.transform.SetParent(transform.parent.transform, false);
            popup.transform.localPosition = ourCellPoint;
            var group = popup.GetComponent<CanvasGroup>();
            group.alpha = 0f;
            LeanTween.value(popup, 0f, 1f, 0.2f).setOnUpdate(delegate (float val) { group.alpha = val; }).setOnComplete(delegate () {
                LeanTween.value(popup, 1f, 0f, 0.5f).setDelay(Consts.POINTS_RASE_TIME - 0.55f).setOnUpdate(delegate (float val) { group.alpha = val; }).setOnComplete(delegate () {
                    GameObject.Destroy(popup);
                });
            });
            LeanTween.moveLocalY(popup, popup.transform.localPosition.y + 130f, Consts.POINTS_RASE_TIME);
        }

        if (e.Data.ContainsKey("x2")) {
            //Show universalEffect;

            Vector3 from = new Vector3((Single)e.Data["x2"], (Single)e.Data["y2"], 0);

            GameObject adder = Instantiate(AddingUniversalPipeEffect, Vector3.zero, Quaternion.identity);
            adder.transform.SetParent(transform.parent.transform, false);
            // Placing the effect at each local point and reading its world position converts both
            // points into the world space the spline action uses.
            adder.transform.localPosition = from;
            from = adder.transform.position;
            adder.transform.localPosition = ourCellPoint;
            ourCellPoint = adder.transform.position;

            // Random.Range with integer bounds excludes the maximum, so one of three splines is
            // picked, numbered 1 to 3.
            List<Vector3> spline = GameManager.Instance.GameData.XMLSplineData[String.Format("chip_get_{0}", UnityEngine.Random.Range(1, 4))];
            MoveSplineAction ma = new MoveSplineAction(adder, spline, ourCellPoint, from, 0.5f);
            _worker.AddParalelAction(ma);
            // Destroyed on a fixed timer, whatever state the spline action is in.
            GameObject.Destroy(adder, Consts.ADD_POINTS_EFFECT_TIME + 0.1f);
        }
    }

    void Update() {
        // Without this per-frame step the spline effects would never move.
        _worker.UpdateActions(Time.deltaTime);
    }
}
