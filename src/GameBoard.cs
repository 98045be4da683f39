/*
 * Runs the board of a match-two puzzle on a WIDTH x HEIGHT grid of SSlot objects, for both the
 * endless and the levelled mode. Columns 0 and WIDTH-1 hold the edge pieces: Key pipes on the
 * left, and KeyHole or BunnyHole pipes on the right. Columns 1 to WIDTH-2 hold the movable pipes.
 * Awake builds the object pools and the slot grid. PlayGame or PlayLeveledGame then runs a
 * creation coroutine that fills the slots and sets the Play state. Update passes input to the
 * slots, and TryMatch checks each swipe against the queue pair. A correct swipe starts
 * OnTurnWasMade, which runs CheckBoard and through it TryKeyWorkCoroutine, the falling loops and
 * refills, and ends in CheckIfLoose. CheckIfLoose can reshuffle the field or end the game.
 * GameState gates input throughout, and the Slots grid, the pools, _rabbitRunTime and
 * _possibleAims are shared by all these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using MELDENEX;

using UIConsts = MELDENEX.UIConsts;
using UserData = MELDENEX.UserData;

public class GameBoard : MonoBehaviour
{
    /// <summary>
    /// Offset of slot (0,0), set in Awake so that the grid is centred on the origin. With SlotSize
    /// 1.5 it comes to (-4.5, -4.85): x is -7*0.75 + 0.75, and y is -8*0.75 + 0.75 + 0.4.
    /// </summary>
    public static Vector2 DXDY = Vector2.zero;

	/// <summary>
	/// Depths: slots lie at -0.05 and pipes at PipeZ. PipeZForMatch lifts swapped pipes further
	/// forward while they move.
	/// </summary>
	public static float SlotZ = -0.05f;
	public static float PipeZ = -0.5f;
	public static float PipeZForMatch = -2f;
	public static float SlotSize = 1.5f;
	public static float ImpulseSpeed = 30f;

    /// <summary>
    /// Only columns 1 to WIDTH-2 take player pipes. Column 0 holds Key pipes and column WIDTH-1
    /// holds their targets, as IsSlotInBoard and the scans below require.
    /// </summary>
    public const int WIDTH = 7;
    public const int HEIGHT = 8;

    public List<GameObject> Decorations = new List<GameObject>();

    /// <summary>
    /// Set true by OnTurnWasMade and false by the booster coroutines. CheckBoard reads it to decide
    /// whether to advance the queue panel.
    /// </summary>
    private bool _showNextQueue = false;
    public GameObject BumpShakeObject;

    /// <summary>
    /// Offsets written by the bump and shake tweens and reset to zero when each tween completes.
    /// Update subtracts them from _cameraPos into _cameraPosForShaking.
    /// </summary>
    private float _shakeDx = 0f;
    private float _shakeDy = 0f;
    private Vector3 _cameraPos;
    private Vector3 _cameraPosForShaking = Vector3.zero;

    public QueuePanel AQueuePanel;
    public MovesPanel AMovesPanel;
    public LevelPanel ALevelPanel;

    public List<Sprite> Sprites;
    /// <summary>
    /// Counts the reshuffles done in ReshaffleField. It is sent with the session statistics and
    /// cleared by Reset.
    /// </summary>
    private int _reshafflesCount = 0;

    /// <summary>
    /// Sprite cache keyed by name. Awake fills it from Sprites, and GetSprite adds anything it
    /// loads later.
    /// </summary>
    private Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

    public static EGameType GameType = EGameType.None;

    public List<GameObject> PipesPrefabs;
    public List<GameObject> ColoredPipesPrefabs;
    public GameObject SSlotPrefab;
    public GameObject SStepPrefab;

    public Transform SlotsContainer;
    public GameObject MatchEffectPrefab;

    /// <summary>
    /// Points per colour index. Reset gives it CLASSIC_GAME_COLORS zero entries, and GetTotalPoints
    /// sums it.
    /// </summary>
    private List<long> _resources = new List<long>();

    /// <summary>
    /// The two positions of the first playable pair found by IsMovesExists. The wrong-match
    /// tutorial points at them only when exactly two are stored.
    /// </summary>
    private List<BoardPos> _possibleMatch = new List<BoardPos>();

    public EGameState GameState;

    public int ColorsCount = 5;
    public int _allTurns = 0;
    /// <summary>
    /// OnTurnWasMade spends MovesLeft first and takes from AdditionalMovesLeft only once MovesLeft
    /// is 0. The level is lost when both are 0 or below.
    /// </summary>
    public int MovesLeft = 0;
    public int AdditionalMovesLeft = 0;

    public SSlot DragSlot = null;

    public bool ClickClick = false;

    /// <summary>
    /// Percentage compared in GetAndSortPossibleAims. A roll in 0-100 above Luck makes the next
    /// queue pair come from colour counts, not from real adjacent pairs, so higher Luck gives more
    /// directly playable pairs.
    /// </summary>
    [HideInInspector]
    public float Luck = 0f;

    [HideInInspector]
    public List<int> ChipsTypes;

    protected Vector2 _startPos = new Vector2();
    /// <summary>
    /// Finger id of the touch being tracked. It holds NO_TOUCHES while no finger drives a drag.
    /// </summary>
    private int _currentTouchId = Consts.NO_TOUCHES;

    /// <summary>
    /// Countdown for running Key pipes. -1 means idle, a positive value counts down per frame and
    /// is clamped at 0, and SKIP_RUNNING means a tap asked to skip. LeftMouseDownByPosition ignores
    /// presses while it is 0 or more.
    /// </summary>
    private float _rabbitRunTime = -1;

    private SSlot _highlightedSlot = null;

    public GameObject OutOfPossibleMovesPrefab;
    public GameObject FiveMovesLeftPrefab;

    /// <summary>
    /// When false, TryFallPipes never drops new pipes into vacated rows; existing rows still fall.
    /// It comes from the level data and is true in endless games.
    /// </summary>
    private bool PipesFalls = true;

    /// <summary>
    /// Reset to DELAY_TO_ANIMATION_OF_FIELD at level start and on every press or release.
    /// </summary>
    private float _delayToFieldAnimation = 0;

    public UIDebugText DebugText;

    /// <summary>
    /// One state per row from GetRowsStates, taken at the start of CheckBoard and again on each
    /// fall pass. TryKeyWorkCoroutine lets a Key run only in rows whose stored state is 0.
    /// </summary>
    private List<int> _rowsStates = new List<int>();

    private int _lastCarrotHelpCounter;
    /// <summary>
    /// Struct holding the pair forced by the last-carrot help. Value -1 means inactive; otherwise
    /// it counts the consecutive turns on which TryLastCarrotHelp found a usable pair. Once Value
    /// reaches LAST_CARROT_HELP_MOVES, GenerateNextMove returns its Colors.
    /// </summary>
    private PossibleAim _lastCarrotHelpPossibleAim;

    [HideInInspector]
    public BoosterButton SelectedBooster = null;

    public EndlessQueue EndlessQueue;
    /// <summary>
    /// Number of KeyHoles reached by Key pipes in the current endless turn. CheckBoard tries to add
    /// one new Key and KeyHole for each.
    /// </summary>
    private int _carrotsTaken = 0;

    public TutorPopup _tutorPopup = null;
    /// <summary>
    /// Slot that received a universal pipe from the speed bonus. x = -1 means none. CheckIfLoose
    /// clears it after its one chance to show the universal tutorial.
    /// </summary>
    private BoardPos _universalPipeWasAddedAt;

    /// <summary>
    /// Level assets keyed by the part of the asset name before the first underscore, for example
    /// "12" or "12tutorial".
    /// </summary>
    private Dictionary<string, ScriptableLevelData> LevelsData = new Dictionary<string, ScriptableLevelData>();

    public GameMenuUIController GameMenuUIController = null;
    public BoosterAnimationController BoosterAnimations = null;

    /// <summary>
    /// Start and final swap positions, kept as fields because the LeanTween completion callbacks of
    /// SwapTwoPipesInSlots read them.
    /// </summary>
    private Vector3 _posAswap;
    private Vector3 _posBswap;
    private Vector3 _posAFinalSwap;
    private Vector3 _posBFinalSwap;

    private int _screenshotNumber = 1;

    private Camera _camera;
    private Canvas _canvas;
    /// <summary>
    /// Finds the object named "UICanvas" on first use and caches its Canvas.
    /// </summary>
    public Canvas ACanvas
    {
        get
        {
            if (_canvas == null)
            {
                _canvas = GameObject.Find("UICanvas").GetComponent<Canvas>();
            }
            return _canvas;
        }
        set
        {
            _canvas = value;
        }
    }

    /// <summary>
    /// Indexed [x, y] with y = 0 the lowest row, because SlotPos adds y * SlotSize upwards. Falling
    /// pipes move to lower y.
    /// </summary>
    public SSlot[,] Slots { get; protected set; }
    /// <summary>
    /// Pool lists keyed "SSlots", "Colored_&lt;colour&gt;", "Pipe_&lt;type&gt;" and "SSteps". An
    /// object counts as free while it is inactive, so deactivating a pipe returns it.
    /// </summary>
    public Dictionary<string, List<GameObject>> Pool { get; protected set; }

    private void Awake()
    {
        // Every ScriptableLevelData under Resources/Levels is indexed by its name prefix. When two
        // assets share a prefix, the first loaded is kept and the clash is logged as an error.
        UnityEngine.Object[] myRes = Resources.LoadAll("Levels", typeof(ScriptableLevelData));
        string tempLevelName = string.Empty;
        for (int i = 0; i < myRes.Length; i++)
        {
            tempLevelName = myRes[i].name;
            string[] parts = tempLevelName.Split('_');
            if (LevelsData.ContainsKey(parts[0])) {
                Debug.LogError("LEVEL!!!" + parts[0]);
            } else {
                ScriptableLevelData tempScriptableLD = (ScriptableLevelData)myRes[i];
                LevelsData.Add(parts[0], tempScriptableLD);
            }
        }

        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = Consts.MAX_FPS;

        // The struct's list starts null and must exist before ClearLastCarrotHelpCounter or
        // TryLastCarrotHelp call Slots.Clear.
        _lastCarrotHelpPossibleAim.Slots = new List<SSlot>();

        _camera = Camera.main;

        // Registers this board before Reset, and later code reaches it again through
        // GameManager.Game.
        Singleton<GameManager>.Instance.Game = this;

        // Reset reads _camera, so the camera must be fetched first.
        Reset();

        // Centres the grid: half the board size back, plus half a slot, because SlotPos returns
        // slot centres.
        DXDY = new Vector2(-7f * SlotSize / 2f + SlotSize / 2f,
                           -8f * SlotSize / 2f + SlotSize / 2f);

        DXDY.y += 0.4f;

        Pool = new Dictionary<string, List<GameObject>>();
        Pool.Add("SSlots", new List<GameObject>());

        // The inclusive bound creates CLASSIC_GAME_COLORS + 1 coloured pools, one for every colour
        // value GetPipeFromPool may be given.
        for (int i = 0; i <= Consts.CLASSIC_GAME_COLORS; i++) {
            Pool.Add("Colored_" + i, new List<GameObject>());
        }

        // One pool per pipe type from Blocker's value up to 9. GetPipeFromPool needs a key for
        // every non-Key type it is asked for.
        for (EPipeType i = EPipeType.Blocker; (int)i < 10; i++) {
            Pool.Add("Pipe_" + (int)i, new List<GameObject>());
        }

        Pool.Add("SSteps", new List<GameObject>());

        // Stays paused until a level creation coroutine calls UnsetPause.
        SetGameState(EGameState.Pause);

        CreateSlots();

        _universalPipeWasAddedAt.x = -1;
        _universalPipeWasAddedAt.y = -1;

        // Dictionary.Add throws on two sprites with the same name.
        for (int i = 0; i < Sprites.Count; i++)
        {
            _sprites.Add(Sprites[i].name, Sprites[i]);
        }

        // Remote values are applied once now and again on each update. OnDestroy removes the
        // handler so a destroyed board is not called.
        ApplyRemoteSettings();
        RemoteSettings.Updated += HandleRemoteUpdate;
    }

    void OnDestroy()
    {
        RemoteSettings.Updated -= HandleRemoteUpdate;
    }

    private void Start() {
        // Keeps the camera's z and moves it to the origin, where the grid is centred.
        _camera.transform.position = new Vector3(0f, 0f, _camera.transform.position.z);
    }

    /// <summary>
    /// Runs every frame. The lives panel always updates, but board logic runs only while one of the
    /// three game menus is current. A lost game does nothing more, and a paused game only listens
    /// for a tap that skips the Key run.
    /// </summary>
    private void Update()
    {
        LivesPanel.UpdateLivesPanel();

        if (Singleton<GameManager>.Instance.CurrentMenu != UISetType.EndlessGame
         && Singleton<GameManager>.Instance.CurrentMenu != UISetType.LeveledGame
         && Singleton<GameManager>.Instance.CurrentMenu != UISetType.ChallengeGame) {
            return;
        }

        Cheats.CheckMatchCheats(this);

        if (IsLoose()) {
            return;
        }

        if (IsPause()) {
            TrySkipRabbitsRun();
            return;
        }

        _cameraPosForShaking = _cameraPos;
        _cameraPosForShaking.x -= _shakeDx;
        _cameraPosForShaking.y -= _shakeDy;
        
        UpdateInput();

        TryAnimateField();
    }

    /// <summary>
    /// Acts only while a Key run is counting down. The first new touch or left click sets
    /// SKIP_RUNNING, which ends WaitForRabbitsCoroutine and makes TryKeyWorkCoroutine finish the
    /// run at once.
    /// </summary>
    private void TrySkipRabbitsRun() {
        if (_rabbitRunTime <= 0f) {
            return;
        }
        

        if (Consts.IS_TOUCH_DEVICE) {
            foreach (Touch touch in Input.touches) {
                var phase = touch.phase;
                if (phase == TouchPhase.Began) {
                    _rabbitRunTime = Consts.SKIP_RUNNING;
                    return;
                }
            }
        } else {
            if (Input.GetMouseButtonDown(0)) {
                _rabbitRunTime = Consts.SKIP_RUNNING;
                return;
            }
        }
    }

    private void TryAnimateField()
    {
    }

    /// <summary>
    /// Plays a diagonal wave over the coloured pipes in the playable columns and skips the
    /// highlighted slot. The delay is (7 - row + column) steps, so (1,7) starts after 1 step and
    /// (5,0) after 12.
    /// </summary>
    private void AnimateField() {
        int wInt = 1;
        int wMax = WIDTH - 2;

        for (int hInt = 0; hInt < HEIGHT; hInt++) {
            for (int wIter = wInt; wIter <= wMax; wIter++) {
                SSlot slot = GetSlot(wIter, hInt);

                SPipe pipe = slot.Pipe;
                if (slot != _highlightedSlot && pipe != null && pipe.PipeType == EPipeType.Colored) {
                    float timeShift = ((8 - hInt - 1) + wIter) * Consts.ANIMATION_OF_FIELD_TIME_BETWEEN_LINES;
                    pipe.PlayFieldAnimation(timeShift);
                }
            }
        }
    }

    /// <summary>
    /// Returns the centre of slot (x, y) at slot depth. For (3,4) with the default values it gives
    /// (0, 1.15, -0.05).
    /// </summary>
    public static void SlotPos(ref Vector3 res, int x, int y)
    {
        res.x = DXDY.x + x * SlotSize;
        res.y = DXDY.y + y * SlotSize;
        res.z = SlotZ;
    }

    public static void SlotPos(ref Vector3 res, Vector2 posin)
    {
        SlotPos(ref res,  (int)posin.x,  (int)posin.y);
    }

    public static void PipePos(ref Vector3 res, int x, int y)
    {
        SlotPos(ref res, x, y);
        res.z = PipeZ;
    }

    public static void PipePos(ref Vector3 res, Vector2 posin)
    {
        SlotPos(ref res, (int)posin.x, (int)posin.y);
        res.z = PipeZ;
    }

    /// <summary>
    /// Inverse of SlotPos, rounding up after subtracting half a slot. World x 0 gives (0 + 4.5)/1.5
    /// - 0.5 = 2.5, which becomes 3. The shared edge at x = -3.75 maps to column 0. Points off the
    /// grid give indices outside 0..WIDTH-1, which IsSlotInBoard rejects.
    /// </summary>
    public static BoardPos SlotPosIn(float x, float y)
    {
        BoardPos res;
        float dx = (x - DXDY.x) / SlotSize - 0.5f;
        float dy = (y - DXDY.y) / SlotSize - 0.5f;
        res.x = Mathf.CeilToInt(dx);
        res.y = Mathf.CeilToInt(dy);
        return res;
    }

    public static BoardPos SlotPosIn(Vector2 pos)
    {
        return SlotPosIn(pos.x, pos.y);
    }

    /// <summary>
    /// True only for the playable columns 1 to WIDTH-2 and rows 0 to HEIGHT-1. Edge columns count
    /// as outside for input and neighbour checks.
    /// </summary>
    public bool IsSlotInBoard(int i, int j)
    {
        if (i >= WIDTH - 1 || i < 1 || j >= HEIGHT || j < 0) {
            return false;
        }
        
        return true;
    }

    public bool IsSlotInBoard(BoardPos posInd)
    {
        return IsSlotInBoard(posInd.x, posInd.y);
    }

    /// <summary>
    /// No bounds check, so callers must pass indices inside Slots. TryGetSlot returns null instead.
    /// </summary>
    public SSlot GetSlot(int i, int j)
    {
        return Slots[i, j];
    }

    public SSlot GetSlot(BoardPos posInd)
    {
        return GetSlot(posInd.x, posInd.y);
    }

    /// <summary>
    /// Keeps the slot's own X and Y, the array cell and its world position in agreement.
    /// </summary>
    public void SetSlot(int i, int j, SSlot slot)
    {
        slot.X = i;
        slot.Y = j;
        Slots[i, j] = slot;

        SlotPos(ref _tempSlotPos, i, j);
        slot.transform.position = _tempSlotPos;
    }

    private Vector3 _tempSlotPos = Vector3.zero;
    /// <summary>
    /// Uses the creating pool getter, so every cell gets a new instance even when inactive slots
    /// are pooled. The parent is set with worldPositionStays false, and the world position is set
    /// afterwards.
    /// </summary>
    protected void CreateSlots()
    {
        Slots = new SSlot[WIDTH, HEIGHT];

        for (int i = 0; i < WIDTH; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                GameObject next = GetSSlotFromPoolWithCreation();
                next.transform.SetParent(SlotsContainer, false);

                SSlot tempSlot = next.GetComponent<SSlot>();                

                SlotPos(ref _tempSlotPos, i, j);
                next.transform.position = _tempSlotPos;
                tempSlot.InitSlot(i, j);

                Slots[i, j] = tempSlot;
            }
        }
    }
    /// <summary>
    /// A negative colour is replaced by a random one only for Colored pipes. Scale is reset and
    /// running tweens are cancelled because pooled objects may come back mid-animation.
    /// </summary>
    public SPipe CreatePipe(EPipeType pType, int parameter, int color)
    {
        SPipe result = null;
        GameObject go = null;

        if (pType == EPipeType.Colored && color < 0) {
            color = GetRandomColor();
        }

        go = GetPipeFromPool(pType, color);
        go.transform.SetParent(SlotsContainer, false);

        SPipe tempPipe = go.GetComponent<SPipe>();
        tempPipe.InitPipe(parameter, color);
        result = tempPipe;

        result.transform.localScale = Vector3.one;
        LeanTween.cancel(go);

        return result;
    }

    /// <summary>
    /// Takes every pipe out of its slot and deactivates it at once, which returns it to its pool
    /// without animation.
    /// </summary>
    public void ClearBoardForce() {
        if (Slots == null) {
            return;
        }

        for (int i = 0; i < WIDTH; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SPipe pipe = Slots[i, j].TakePipe();
                if (pipe) {
                    pipe.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Empties the grid and hides every step. Each removed pipe hides after (HEIGHT - Y) *
    /// RESHAFFLE_TIME, so a pipe with Y 7 goes after one step and one with Y 0 after eight, which
    /// the eight-step wait in the creation coroutines covers.
    /// </summary>
    protected IEnumerator ClearBoard()
    {
        if (Slots != null) {
            for (int i = 0; i < WIDTH; i++) {
                for (int j = 0; j < HEIGHT; j++) {
                    SPipe pipe = Slots[i, j].TakePipe();
                    Slots[i, j].HideStep(0f);

                    if (pipe) {
                        LeanTween.delayedCall(gameObject, (HEIGHT - pipe.Y) * Consts.RESHAFFLE_TIME, () => {
                            pipe.PlayHideAnimation();
                        });
                    }
                }
            }
        }

        yield return null;
    }

    protected IEnumerator ClearBoardQuickly() {
        if (Slots != null) {
            for (int i = 0; i < WIDTH; i++) {
                for (int j = 0; j < HEIGHT; j++) {
                    SPipe pipe = Slots[i, j].TakePipe();
                    Slots[i, j].HideStep(0f);

                    if (pipe) {
                        pipe.PlayHideAnimation();
                    }
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Boosters and carrot help are cleared before the old board is removed. The dark-screen wait
    /// applies only when the decorations change.
    /// </summary>
    protected IEnumerator ResetBeforeLevelCreation(bool darkScreenPause) {
        ResetBoosters();
        ClearLastCarrotHelpCounter();

        if (darkScreenPause) {
            yield return new WaitForSeconds(Consts.DARK_SCREEN_SHOW_HIDE_TIME);
        }

        yield return StartCoroutine(ClearBoard());
    }

    /// <summary>
    /// Builds an endless board from saved or starting data. Resources are restored first. Every
    /// listed slot is prepared before any is initialised or given its pipe, and Play is set only
    /// after the queue has loaded and the board animation time has passed.
    /// </summary>
    protected IEnumerator CreateLevel(LevelData levelData, bool fillEmptySlots)
    {
        Luck = 0f;
        PipesFalls = true;

        ColorsCount = levelData.ColorsCount;

        for (int i = 0; i < levelData.Resources.Count; i++)
        {
            SetResourceForce(levelData.Resources[i], i);
        }

        yield return StartCoroutine(ResetBeforeLevelCreation(false));

        _allTurns = levelData.AllTurnes;

        for (int i = 0; i < levelData.Slots.Count; i++)
        {
            int x = levelData.Slots[i].x;
            int y = levelData.Slots[i].y;
            Slots[x, y].PrepareSlot(levelData.Slots[i]);            
        }
        for (int i = 0; i < levelData.Slots.Count; i++) {
            int x = levelData.Slots[i].x;
            int y = levelData.Slots[i].y;

            Slots[x, y].InitSavedSlot(levelData.Slots[i]);
            EPipeType pType = levelData.Slots[i].pt;
            if (pType != EPipeType.None) {
                Slots[x, y].AddPipeAfterReshaffle(pType, levelData.Slots[i].p, levelData.Slots[i].c);
            }
        }

        // Only a fresh game fills the gaps with random pipes; a resumed board keeps exactly what
        // was saved.
        if (fillEmptySlots) {
            FillEmptySlots();
        }

        yield return StartCoroutine(AQueuePanel.LoadPanel(levelData));
        
        yield return new WaitForSeconds(Consts.RESHAFFLE_TIME * 8 + 0.25f);

        UpdateSteps();

        _delayToFieldAnimation = Consts.DELAY_TO_ANIMATION_OF_FIELD;

        UnsetPause();
    }

    /// <summary>
    /// Builds a levelled board from a ScriptableLevelData. It sets luck, moves and colours, clears
    /// the old board, applies the stored slots in two passes, fills gaps and loads the queue. After
    /// the start tutorials it checks whether the board is already won or lost before enabling play.
    /// </summary>
    protected IEnumerator CreateLeveledLevel(ScriptableLevelData levelData, bool darkScreenPause)
    {
        Luck = levelData.Luck;
        PipesFalls = levelData.PipesFalls;

        ColorsCount = levelData.ColorsCount;

        MovesLeft = levelData.MaxMovesCount;

        // The additional moves granted by the in-app option are reset to ADDITIONAL_MOVES at every
        // level start.
        if (Singleton<GameManager>.Instance.Player.AdditionalMovesInApp) {
            Singleton<GameManager>.Instance.Player.AdditionalMoves = Consts.ADDITIONAL_MOVES;
            AdditionalMovesLeft = Singleton<GameManager>.Instance.Player.AdditionalMoves;
        } else {
            AdditionalMovesLeft = 0;
        }
        
        AMovesPanel.SetAmountForce(MovesLeft, AdditionalMovesLeft);
        ALevelPanel.SetText();

        yield return StartCoroutine(ResetBeforeLevelCreation(darkScreenPause));
        
        for (int i = 0; i < levelData.NeededStates.Count; i++)
        {
            int x = levelData.NeededStates[i].x;
            int y = levelData.NeededStates[i].y;
            Slots[x, y].PrepareSlot(levelData.NeededStates[i]);
        }
        for (int i = 0; i < levelData.NeededStates.Count; i++)
        {
            int x = levelData.NeededStates[i].x;
            int y = levelData.NeededStates[i].y;

            Slots[x, y].InitSavedSlot(levelData.NeededStates[i]);
            EPipeType pType = levelData.NeededStates[i].pt;
            if (pType != EPipeType.None)
            {
                Slots[x, y].AddPipeAfterReshaffle(pType, levelData.NeededStates[i].p, levelData.NeededStates[i].c);
            }
        }

        // Seeds Unity's generator with the level id, so FillEmptySlots and the random colours that
        // follow repeat for the same level and layout.
        UnityEngine.Random.InitState(levelData.Id);

        if (levelData.FillEmpty) {
            FillEmptySlots();
        }        

        yield return StartCoroutine(AQueuePanel.LoadPanel(levelData));

        // The first queue pair is shown here only when no start tutorial took over.
        if (!_tutorPopup.ShowTutorPopupsAtStart(Singleton<GameManager>.Instance.Player.CurrentLevel)) {
            yield return StartCoroutine(AQueuePanel.ShowNext(true, false));
        }

        if (!Singleton<GameManager>.Instance.Player.IsTutorialShowed("TUNEL_TUTOR_A")) {
            // Despite its name, GetYPosOfKeyhole looks for a BunnyHole in the right column. The
            // tunnel tutorial shows only if one exists.
            int boardY = GetYPosOfKeyhole();

            if (boardY >= 0) {
                _tutorPopup.ShowTutorPopup("TUNEL_TUTOR_A");
                _tutorPopup.ShowTutorPopup("TUNEL_TUTOR_B");
            }
        }

        if (!Singleton<GameManager>.Instance.Player.IsTutorialShowed("2_CARROTS_TUTOR")) {
            int amountOfCarrots = GetAmountOfCarrotsAtStart();

            if (amountOfCarrots >= 2) {
                _tutorPopup.ShowTutorPopup("2_CARROTS_TUTOR");
            }
        }

        yield return new WaitForSeconds(Consts.RESHAFFLE_TIME * 8 + 0.25f);

        UpdateSteps();

        _delayToFieldAnimation = Consts.DELAY_TO_ANIMATION_OF_FIELD;

        // Runs before UnsetPause, so a board that is won or has no move is handled at once.
        CheckIfLoose();

        UnsetPause();
    }

    /// <summary>
    /// Gives the empty playable slots a balanced set of colours. Indices cycle 0..ColorsCount-1,
    /// are shuffled, then mapped through ChipsTypes. Seven gaps with three colours give
    /// 0,1,2,0,1,2,0 in random order.
    /// </summary>
    private void FillEmptySlots() {
        List<SSlot> slotsForAdding = new List<SSlot>();

        List<int> colors = new List<int>();
        int colorInd = 0;
        for (int i = 1; i < WIDTH - 1; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SSlot tempSlot = GetSlot(i, j);
                if (tempSlot.Pipe == null) {
                    slotsForAdding.Add(Slots[i, j]);
                    colors.Add(colorInd);
                    colorInd++;
                    if (colorInd >= ColorsCount) {
                        colorInd = 0;
                    }
                }
            }
        }

        ShuffleList(colors);

        for (int i = 0; i < slotsForAdding.Count; i++)
        {
            slotsForAdding[i].AddPipeAfterReshaffle(EPipeType.Colored, 0, ChipsTypes[colors[i]]);
        }

        colors.Clear();
        slotsForAdding.Clear();
    }

    public void PlayGame()
    {
		// Resets the speed bonus streak and flags the game as endless before Reset and level
		// creation.
		AQueuePanel.ClearPairAtStart();
		
        _speedBonusState.x = 0f;
        _speedBonusState.y = 0f;
        
        Singleton<GameManager>.Instance.Analytics.AnalyticsEndlessLevelStart();

        GameType = EGameType.Endless;

        Reset();
        bool isFirstGame = false;

        LevelData tempLevelData = new LevelData();

        UserData user = Singleton<GameManager>.Instance.Player;
        // The carrots are counted again as CreateLevel creates them, on a resumed board too.
        user.EndlessCarrotsCount = 0;
        // With no saved board, a fresh endless game starts and the other endless counters are reset. The
        // saved board is only filled in for that fresh start.
        if (user.SavedGame == null || user.SavedGame.Slots.Count == 0) {
            tempLevelData = Singleton<GameManager>.Instance.GameData.StartLevelData;

            user.EndlessCloudsQueue = 0;
            user.EndlessBlockersQueue.Clear();
            user.EndlessStraightCarrotsNeeded = Consts.ENDLESS_STRAIGHT_CARROTS_NEEDED;
            user.EndlessStraightCarrotsCounter = 0;
            isFirstGame = true;
        } else {
            tempLevelData = user.SavedGame;
            user.SavedGame = null;
            Singleton<GameManager>.Instance.Settings.Save(false);
        }

        // Replaces the identity chip list that Reset built with the list saved in the level data.
        ChipsTypes.Clear();

        for (int i = 0; i < tempLevelData.ChipsTypes.Count; i++)
        {
            ChipsTypes.Add(tempLevelData.ChipsTypes[i]);
        }
        for (int i = 0; i < Decorations.Count; i++)
        {
            Decorations[i].SetActive(false);
        }

        // Not awaited: the board stays in the state Reset left until CreateLevel calls UnsetPause.
        StartCoroutine(CreateLevel(tempLevelData, isFirstGame));
    }

    /// <summary>
    /// Starts level CurrentLevel, which is zero-based; analytics, assets and the server see it plus
    /// one. It marks the level visited, turns tutorial helpers off from levels 4 and 5, and may
    /// load a "tutorial" variant of the asset.
    /// </summary>
    public void PlayLeveledGame(bool changeDecor)
    {
        GameType = EGameType.Leveled;
        AQueuePanel.ClearPairAtStart();

        _speedBonusState.x = 0f;
        _speedBonusState.y = 0f;
        
        int level = Singleton<GameManager>.Instance.Player.CurrentLevel;

        LevelState s = Singleton<GameManager>.Instance.Player.LevelsStates[level];
        s.Visited = true;
        // LevelState is written back because the value read out is a copy.
        Singleton<GameManager>.Instance.Player.LevelsStates[level] = s;

        Singleton<GameManager>.Instance.ServerStatistic.StartLevelSession(level + 1);

        Reset();

        int levelToStart = level + 1;
        Singleton<GameManager>.Instance.Analytics.AnalyticsLevelStart(levelToStart);

        string levelWithTutorName = levelToStart.ToString();

        if (levelToStart >= 4) {
            Singleton<GameManager>.Instance.Player.HighlightQueue = false;

            if (levelToStart >= 5) {
                Singleton<GameManager>.Instance.Player.ShowWrongTutor = false;
            }
        }

        if (_tutorPopup.IsNeedFakeLevel()) {
            levelWithTutorName += "tutorial";
        }

        // The indexer throws KeyNotFoundException if no asset has this prefix.
        ScriptableLevelData levelData = LevelsData[levelWithTutorName];
        Debug.Log("levelName: " + levelData.name);

        // The level's chip list replaces the default only when it has at least ColorsCount
        // entries; otherwise the identity list from Reset stays.
        if (levelData.ChipsTypes.Count >= levelData.ColorsCount) {
            ChipsTypes.Clear();

            for (int i = 0; i < levelData.ChipsTypes.Count; i++) {
                ChipsTypes.Add(levelData.ChipsTypes[i]);
            }
        }

        if (changeDecor) {
            for (int i = 0; i < Decorations.Count; i++)
            {
                Decorations[i].SetActive(false);
            }

            // The level must not list more decoration positions than there are Decorations
            // objects. Each decoration is placed at z -1.
            for (int i = 0; i < levelData.DecorPoses.Count; i++)
            {
                Vector3 pos = levelData.DecorPoses[i];
                pos.z = -1;
                Decorations[i].transform.position = pos;
                Decorations[i].SetActive(true);
            }
        }

        Singleton<GameManager>.Instance.Player.AddLiveCredit();
        StartCoroutine(CreateLeveledLevel(levelData, changeDecor));
    }

    public void UnsetPause()
    {
        SetGameState(EGameState.Play);
    }

    public void SetGameState(EGameState astate)
    {
        GameState = astate;
    }

    /// <summary>
    /// Snapshot for resuming an endless game. The LevelData's Resources list must already have
    /// CLASSIC_GAME_COLORS entries. Every occupied slot, edge columns included, is stored with its
    /// type, colour and parameter, and the queue state is stored too.
    /// </summary>
    protected LevelData GetLevelToSave()
    {
        LevelData levelData = new LevelData();

        levelData.AllTurnes = _allTurns;
        levelData.ColorsCount = ColorsCount;

        levelData.ChipsTypes.Clear();
        
        for (int i = 0; i < Consts.CLASSIC_GAME_COLORS; i++)
        {
            levelData.Resources[i] = GetResourceAmount(i);
            levelData.ChipsTypes.Add(ChipsTypes[i]);
        }

        for (int i = 0; i < WIDTH; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SSlot slot = Slots[i, j];
                SPipe pipe = slot.Pipe;
                if (pipe != null) {
                    SSlotData slotData = new SSlotData();
                    slotData.x = slot.X;
                    slotData.y = slot.Y;
                    slotData.pt = pipe.PipeType;
                    slotData.c = pipe.AColor;
                    slotData.p = pipe.Param;

                    levelData.Slots.Add(slotData);
                }
            }
        }

        levelData.Queue = AQueuePanel.GetStateToSave();

        return levelData;
    }

    protected void ShowDarkScreenForce()
    {
    }

    protected void ShowDarkScreen()
    {
    }
    
    /// <summary>
    /// Always instantiates and registers a new slot, even if inactive ones are pooled.
    /// </summary>
    public GameObject GetSSlotFromPoolWithCreation() {
        _objectsForPool = Pool["SSlots"];
        GameObject newGo = Instantiate(SSlotPrefab, Vector3.zero, Quaternion.identity);
        _objectsForPool.Add(newGo);
        _objectsForPool = null;
        return newGo;
    }

    /// <summary>
    /// Reuses the first inactive pooled slot, and instantiates only when none is free.
    /// </summary>
    public GameObject GetSSlotFromPool()
    {
        _objectsForPool = Pool["SSlots"];

        for (int i = 0; i < _objectsForPool.Count; i++)
        {
            if (!_objectsForPool[i].activeSelf)
            {
                GameObject tempGo = _objectsForPool[i];
                tempGo.SetActive(true);
                _objectsForPool = null;
                return tempGo;
            }
        }

        GameObject newGo = Instantiate(SSlotPrefab, Vector3.zero, Quaternion.identity);
        _objectsForPool.Add(newGo);
        _objectsForPool = null;
        return newGo;
    }

    /// <summary>
    /// Scratch reference to the pool list being searched, pointed at a list by the pool getters.
    /// </summary>
    private List<GameObject> _objectsForPool = new List<GameObject>();
    /// <summary>
    /// Key pipes bypass the pool and are instantiated every time, which is why TeleportateBunny
    /// destroys them. Coloured pipes are pooled per colour, all other pipes per type. A new object
    /// is added to its pool, so deactivating it later frees it.
    /// </summary>
    public GameObject GetPipeFromPool(EPipeType pType, int color = -1)
    {
        int pipeTypeIndex = (int)pType;
        string key = pipeTypeIndex.ToString();
        if (pType == EPipeType.Key) {
            GameObject tempGo = Instantiate(PipesPrefabs[pipeTypeIndex], Vector3.zero, Quaternion.identity);
            tempGo.transform.SetParent(SlotsContainer, false);
            return tempGo;
        }

        _objectsForPool = null;
        if (pType == EPipeType.Colored) {
            _objectsForPool = Pool["Colored_" + color];
        } else {
            _objectsForPool = Pool["Pipe_" + key];
        }

        for (int i = 0; i < _objectsForPool.Count; i++)
        {
            if (!_objectsForPool[i].activeSelf)
            {
                GameObject tempGo = _objectsForPool[i];
                tempGo.SetActive(true);
                _objectsForPool = null;
                return tempGo;
            }
        }

        GameObject newGo = null;
        if (pType == EPipeType.Colored) {
            newGo = Instantiate(ColoredPipesPrefabs[color], Vector3.zero, Quaternion.identity);
        } else {
            newGo = Instantiate(PipesPrefabs[pipeTypeIndex], Vector3.zero, Quaternion.identity);
        }
        newGo.transform.SetParent(SlotsContainer, false);
        _objectsForPool.Add(newGo);
        _objectsForPool = null;
        return newGo;
    }

    public GameObject GetSStepFromPool()
    {
        _objectsForPool = Pool["SSteps"];

        for (int i = 0; i < _objectsForPool.Count; i++)
        {
            if (!_objectsForPool[i].activeSelf)
            {
                _objectsForPool[i].SetActive(true);
                return _objectsForPool[i];
            }
        }

        GameObject newGo = Instantiate(SStepPrefab, Vector3.zero, Quaternion.identity);
        _objectsForPool.Add(newGo);
        _objectsForPool = null;
        return newGo;
    }

    private SSlot TryGetSlot(int x, int y) {
        if (x < 0 || y < 0 || x >= WIDTH || y >= HEIGHT) {
            return null;
        }

        return Slots[x, y];
    }

    private List<SSlot> _forFreeSlots = new List<SSlot>();
    /// <summary>
    /// Puts a pipe of the given type with a random colour into a random empty playable slot. It
    /// logs and returns false when no slot is free, then checks whether the new board is lost.
    /// </summary>
    public bool AddRandomPipe(EPipeType newPipeType, ref float adelay)
    {
        GetEmptySSlots();

        if (_forFreeSlots.Count == 0) {
            Debug.LogError("NO FREE SLOT!");
            return false;
        }

        EPipeType tempType = newPipeType;
        int tempColor = GetRandomColor();
        SSlot tempSlot = _forFreeSlots[UnityEngine.Random.Range(0, _forFreeSlots.Count)];
        SPipe tempPipe = GetPipeFromPool(tempType, tempColor).GetComponent<SPipe>();
        tempPipe.InitPipe(0, tempColor);
        tempSlot.SetPipe(tempPipe, true);
        tempPipe.PlayAddAnimation();
        _forFreeSlots.Clear();

        CheckIfLoose();

        return true;
    }

    /// <summary>
    /// Refills _forFreeSlots with the empty playable slots. Callers use the list at once and clear
    /// it.
    /// </summary>
    public void GetEmptySSlots()
    {
        _forFreeSlots.Clear();
        for (int i = 1; i < WIDTH - 1; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                if (Slots[i, j].IsEmpty()) {
                    _forFreeSlots.Add(Slots[i, j]);
                }
            }
        }
    }

    /// <summary>
    /// The tween plays 0 to 1 and back twice, so the x offset swings to xpower and returns. Any
    /// running bump or shake on the same object is cancelled first, and completion zeroes both
    /// offsets.
    /// </summary>
    public void BumpCameraHorizontal(float xpower, float time)
    {
		if (!Singleton<GameManager>.Instance.Player.Bump)
		{
			return;
		}
		
        MusicManager.playSound("chip_hit");
        LeanTween.cancel(BumpShakeObject);

        LeanTween.value(BumpShakeObject, 0f, 1f, time).setLoopPingPong().setLoopCount(2).setOnUpdate(
            (float val) =>
            {
                _shakeDx = val * xpower;
            }
        ).setOnComplete(() => 
            { 
                _shakeDx = 0f;
                _shakeDy = 0f;
            }
        );
    }

    public void BumpCameraVertical(float ypower, float time)
    {
		if (!Singleton<GameManager>.Instance.Player.Bump)
		{
			return;
		}
		
        MusicManager.playSound("chip_hit");
        LeanTween.cancel(BumpShakeObject);

        LeanTween.value(BumpShakeObject, 0f, 1f, time).setLoopPingPong().setLoopCount(2).setOnUpdate(
            (float val) =>
            {
                _shakeDy = val * ypower;
            }).setOnComplete(() => 
            { 
                _shakeDx = 0f;
                _shakeDy = 0f;
            }
        );
    }

    /// <summary>
    /// Each frame picks an offset in [-power, power) per axis; an axis whose power is 0 or below
    /// keeps its value. Offsets return to zero at the end.
    /// </summary>
    public void ShakeCamera(float xpower, float ypower, float time)
    {
		if (!Singleton<GameManager>.Instance.Player.Shake)
		{
			return;
		}
		
        float doublePowerX = xpower * 2f;
        float doublePowerY = ypower * 2f;

        LeanTween.cancel(BumpShakeObject);
        LeanTween.value(BumpShakeObject, 0f, 1f, time).setOnUpdate(
            (float val) =>
            {
                if (xpower > 0f) {
                    _shakeDx = UnityEngine.Random.Range(0f, doublePowerX) - xpower;
                }
                if (ypower > 0f) {
                    _shakeDy = UnityEngine.Random.Range(0f, doublePowerY) - ypower;
                }
            }).setOnComplete(() => 
            { 
                _shakeDx = 0f;
                _shakeDy = 0f;
            }
        );
    }

    public bool IsPlay()
    {
        return GameState == EGameState.Play;
    }

    public int GetPipesCount() {
        int res = 0;
        for (int i = 0; i < WIDTH; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SSlot slot = Slots[i, j];
                SPipe pipe = slot.Pipe;
                if (pipe != null) {
                    res++;
                }
            }
        }

        return res;
    }

    public void SendStatisticForce(bool isWin)
    {
        Singleton<GameManager>.Instance.ServerStatistic.PostSessionToServer(Singleton<GameManager>.Instance.Player.CurrentLevel + 1, isWin, _allTurns, _reshafflesCount);
    }

    /// <summary>
    /// Moves earned from an ad are added and shown before the state is re-evaluated, so the game
    /// can continue or end again.
    /// </summary>
    public void ResumeGame(int movesEarnedByAds = 0) {
        if (movesEarnedByAds != 0)
        {
            MovesLeft += movesEarnedByAds;
            AMovesPanel.SetAmountForce(MovesLeft, AdditionalMovesLeft);
        }
        UnsetPause();
        CheckIfLoose();
    }

    /// <summary>
    /// StopCoroutine with a name stops only coroutines started by that name. This class starts
    /// these four with StartCoroutine(string), which lets a restart end a turn in progress.
    /// </summary>
    public void RestartGame()
    {
        
        StopCoroutine("CheckBoard");
        StopCoroutine("OnTurnWasMade");
        StopCoroutine("BoosterUsedDestroyRandomX");
        StopCoroutine("BoosterDestroySelected");

        if (GameType == EGameType.Leveled) {
            PlayLeveledGame(false);
        } else {
            PlayGame();
        }
    }

    /// <summary>
    /// Saves before the quick clear because GetLevelToSave reads the pipes that ClearBoardQuickly
    /// takes away.
    /// </summary>
    public void GoHome() {

        _tutorPopup.TerminateTutorial();

        SaveGame();
        StartCoroutine(ClearBoardQuickly());

        EventData eventData = new EventData(EventNames.OnOpenFormNeededEvent);
        eventData.Data["form"] = UIConsts.FORM_ID.LEVEL_SELECTION_WINDOW_NEW;
        eventData.Data["scene"] = UISetType.MainMenu;
        Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
    }

    /// <summary>
    /// An endless game that is not lost is saved for resuming, and a lost one drops its save.
    /// Levelled games only persist the settings.
    /// </summary>
    public void SaveGame()
    {
        if (GameType == EGameType.Endless) {
            if (GameState != EGameState.Loose) {
                Singleton<GameManager>.Instance.Player.SaveLastGame(GetLevelToSave());
            } else {
                Singleton<GameManager>.Instance.Player.SavedGame = null;
            }
        } else {
            Singleton<GameManager>.Instance.Settings.Save(false);
        }
    }

    /// <summary>
    /// Recomputes the loss reasons. With no playable pair and the win condition unmet, it either
    /// ends a levelled game that is out of moves, shows the first-time no-moves tutorial, or
    /// reshuffles. When the win condition holds, it falls through to the levelled checks.
    /// </summary>
    public void CheckIfLoose()
    {
        _isLooseByNoPossibleMoves = false;
        _isLooseByNoMoves = false;

        if (!IsMovesExists()) {
            _isLooseByNoPossibleMoves = true;
            _universalPipeWasAddedAt.x = -1;

            if (!CheckLeveledWinCondition()) {
                if (GameType == EGameType.Leveled && MovesLeft <= 0 && AdditionalMovesLeft <= 0) {
                    _isLooseByNoMoves = true;
                    OnLeveledGameLoose();
                    return;
                } else {
                    if (GameType == EGameType.Leveled && !Singleton<GameManager>.Instance.Player.IsTutorialShowed("NO_MOVES_TUTOR")) {
                        SetGameState(EGameState.Pause);
                        // The game stays paused; closing this tutorial starts ReshaffleField
                        // through OnTutorPopupClosed.
                        _tutorPopup.ShowTutorPopup("NO_MOVES_TUTOR");
                    } else {
                        StartCoroutine(ReshaffleField());
                    }
                }
                return;
            }
        } else {
            UnsetPause();
        }

        if (GameType == EGameType.Leveled) {
            if (CheckLeveledWinCondition()) {
                OnLeveledGameWin(false);
                return;
            }

            if (MovesLeft <= 0 && AdditionalMovesLeft <= 0) {
                _isLooseByNoMoves = true;
                OnLeveledGameLoose();
                return;
            }

            // Shown once, when exactly MOVES_LEFT_TO_MESSAGE moves remain, and only from level
            // index 3 onwards.
            if (MovesLeft + AdditionalMovesLeft == Consts.MOVES_LEFT_TO_MESSAGE && Singleton<GameManager>.Instance.Player.CurrentLevel > 2
             && !Singleton<GameManager>.Instance.Player.IsTutorialShowed("5_MOVES_TUTOR")) {
                _tutorPopup.ShowTutorPopup("5_MOVES_TUTOR");
            }

            // The lone-pipe tutorial is tried only when the universal-pipe tutorial was not shown.
            if (!TryToShowUniversalTutor()) {
                TryToShowAloneTutor();
            }
        }

        // The universal tutorial gets one chance per placed universal pipe.
        _universalPipeWasAddedAt.x = -1;
    }

    /// <summary>
    /// Looks for two adjacent movable pipes whose colours match the two queue colours in either
    /// order; universal colours match anything. The first loop pairs each pipe with the one above
    /// it, the second with the one to its right inside the playable columns. It stops at the first
    /// hit and stores its positions in _possibleMatch.
    /// </summary>
    public bool IsMovesExists() {
        _possibleMatch.Clear();
        
        int queueColorA = AQueuePanel.Pipes[0].AColor;
        int queueColorB = AQueuePanel.Pipes[1].AColor;
        int wInt = 1;
        int wMax = WIDTH - 2;

        // SEARCH HORIGONTALLY
        for (int hInt = 0; hInt < HEIGHT - 1; hInt++) {
            for (int wIter = wInt; wIter <= wMax; wIter++) { //computer can use only 5 pipes
                SSlot tempSlot = GetSlot(wIter, hInt);
                SPipe pipe = tempSlot.Pipe;
                if (pipe != null) {
                    if (pipe.PipeType == EPipeType.Colored || pipe.PipeType == EPipeType.ChangeColor || pipe.PipeType == EPipeType.BombCounter) { // only colored pipes can move
                        SSlot tempSlot2 = GetSlot(wIter, hInt + 1);
                        SPipe tempPipe = tempSlot2.Pipe;
                        if (tempPipe != null)
                            if (tempPipe.PipeType == EPipeType.Colored || tempPipe.PipeType == EPipeType.ChangeColor || tempPipe.PipeType == EPipeType.BombCounter) { // if above, is it colored pipe?
                                int pipeColor = pipe.AColor;
                                int tempPipeColor = tempPipe.AColor;
                                bool isCorrect = false;

                                // With queue colours (2,3), a pipe of colour 3 under a pipe of
                                // colour 2 fails this test but passes the next.
                                if (IsSameColors(pipeColor, queueColorA) && IsSameColors(tempPipeColor, queueColorB)) {
                                    isCorrect = true;
                                }
                                if (IsSameColors(pipeColor, queueColorB) && IsSameColors(tempPipeColor, queueColorA)) {
                                    isCorrect = true;
                                }


                                if (isCorrect) {
                                    _possibleMatch.Add(new BoardPos(wIter, hInt));
                                    _possibleMatch.Add(new BoardPos(wIter, hInt + 1));

                                    return true;
                                }
                            }
                    }
                }
            }
        }

        // SEARCH VERTICALLY
        for (int hInt = 0; hInt < HEIGHT; hInt++) {
            for (int wIter = wInt; wIter < wMax; wIter++) {
                SSlot tempSlot = GetSlot(wIter, hInt);
                SPipe pipe = tempSlot.Pipe;
                if (pipe != null) {
                    if (pipe.PipeType == EPipeType.Colored || pipe.PipeType == EPipeType.ChangeColor || pipe.PipeType == EPipeType.BombCounter) { // only colored pipes can move
                        SSlot tempSlot2 = GetSlot(wIter + 1, hInt);
                        SPipe tempPipe = tempSlot2.Pipe;

                        if (tempPipe != null)
                            if (tempPipe.PipeType == EPipeType.Colored || tempPipe.PipeType == EPipeType.ChangeColor || tempPipe.PipeType == EPipeType.BombCounter) { // if at right, is it colored pipe?
                                int pipeColor = pipe.AColor;
                                int tempPipeColor = tempPipe.AColor;
                                bool isCorrect = false;

                                if (IsSameColors(pipeColor, queueColorA) && IsSameColors(tempPipeColor, queueColorB)) {
                                    isCorrect = true;
                                }
                                if (IsSameColors(pipeColor, queueColorB) && IsSameColors(tempPipeColor, queueColorA)) {
                                    isCorrect = true;
                                }


                                if (isCorrect)
                                {
                                    _possibleMatch.Add(new BoardPos(wIter, hInt));
                                    _possibleMatch.Add(new BoardPos(wIter + 1, hInt));

                                    return true;
                                }
                            }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Ends an endless game. The player loses one life and gets coins from the total points, the
    /// save is cleared, the UI switches, and after one second the statistics form opens.
    /// </summary>
    public void OnLoose() {
        Singleton<GameManager>.Instance.Player.RemoveLives(1);
        Singleton<GameManager>.Instance.Player.PlayerCoins += Singleton<GameManager>.Instance.rallazoScore.GetEndlessCoins((int)GetTotalPoints());

        Singleton<GameManager>.Instance.Analytics.AnalyticsEndlessLevelEnd();

        MusicManager.playSound("level_lost");

        SetGameState(EGameState.Loose);

        Singleton<GameManager>.Instance.Player.SavedGame = null;

        Singleton<GameManager>.Instance.CurrentMenu = UISetType.Global;
        {
            EventData eventData = new EventData(EventNames.OnUISwitchNeededEvent);
            eventData.Data["setid"] = UISetType.Global;
            Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
        }

        LeanTween.delayedCall(1f, () => {
            EventData eventData = new EventData(EventNames.OnOpenFormNeededEvent);
            eventData.Data["form"] = UIConsts.FORM_ID.STATISTIC_WINDOW;
            Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
        });
    }

    /// <summary>
    /// Converts a world point to canvas-local coordinates. Viewport values 0..1 are scaled by the
    /// canvas size and shifted by its pivot, so the view centre on a 1080x1920 canvas with pivot
    /// 0.5 maps to (0,0).
    /// </summary>
    public Vector3 ConvertPositionFromLocalToScreenSpace(Vector3 localPos)
    {
        Vector3 res = _camera.WorldToViewportPoint(localPos);
        RectTransform CanvasRect = ACanvas.GetComponent<RectTransform>();
        res.x *= CanvasRect.rect.width;
        res.y *= CanvasRect.rect.height;
        res.x -= CanvasRect.rect.width * CanvasRect.pivot.x;
        res.y -= CanvasRect.rect.height * CanvasRect.pivot.y;
        return res;
    }

    /// <summary>
    /// Missing ids are loaded from Resources on first use and cached. A failed load caches the null
    /// that Resources.Load returns.
    /// </summary>
    public Sprite GetSprite(string id)
    {
        Sprite tempSprite = null;
        if (_sprites.TryGetValue(id, out tempSprite))
        {
            return tempSprite;
        }
        
        string path = "art\\Pipes\\" + id;
        tempSprite = Resources.Load<Sprite>(path);
        _sprites.Add(id, tempSprite);
        return tempSprite;
    }

    /// <summary>
    /// Ends a levelled game as lost. Statistics are sent at once, music fades to silence over one
    /// second if it was audible, and after one second the loss window opens with both loss reasons.
    /// </summary>
    public void OnLeveledGameLoose() {
        bool hidePipes = false;
        _universalPipeWasAddedAt.x = -1;
        
        Singleton<GameManager>.Instance.ServerStatistic.PostSessionToServer(Singleton<GameManager>.Instance.Player.CurrentLevel + 1, false, _allTurns, _reshafflesCount);
        Singleton<GameManager>.Instance.Analytics.AnalyticsLevelEnd(Singleton<GameManager>.Instance.Player.CurrentLevel + 1, _allTurns, 0);

        SetGameState(EGameState.Loose);

        float musicVolume = 0f;
        if (musicVolume < Singleton<GameManager>.Instance.Player.MusicVolume) {
            MusicManager.setMusicVolume(musicVolume, 1f);
        }

        LeanTween.delayedCall(1f, () => {
            if (hidePipes) {
                HideAllPipes();
            }

            MusicManager.playSound("level_lost");

            Singleton<GameManager>.Instance.CurrentMenu = UISetType.Global;
            {
                EventData eventData = new EventData(EventNames.OnUISwitchNeededEvent);
                eventData.Data["setid"] = UISetType.Global;
                Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
            }

            EventData newEventData = new EventData(EventNames.OnOpenFormNeededEvent);
            newEventData.Data["form"] = UIConsts.FORM_ID.LOOSE_WINDOW;
            newEventData.Data["outofmoves"] = _isLooseByNoMoves;
            newEventData.Data["outofpossiblemoves"] = _isLooseByNoPossibleMoves;
            Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(newEventData);
        });
    }

    /// <summary>
    /// The Loose state is also used on a win, so Update stops handling the board. The score is
    /// computed from the moves left before the pipes hide and the win statistics open.
    /// </summary>
    public void OnLeveledGameWin(bool hidePipes)
    {
        Singleton<GameManager>.Instance.Analytics.AnalyticsLevelEnd(Singleton<GameManager>.Instance.Player.CurrentLevel + 1, _allTurns, 1);
        Singleton<GameManager>.Instance.ServerStatistic.PostSessionToServer(Singleton<GameManager>.Instance.Player.CurrentLevel + 1, true, _allTurns, _reshafflesCount);

        _universalPipeWasAddedAt.x = -1;

        SetGameState(EGameState.Loose);

        float musicVolume = 0f;
        if (musicVolume < Singleton<GameManager>.Instance.Player.MusicVolume) {
            MusicManager.setMusicVolume(musicVolume, 1f);
        }

        Singleton<GameManager>.Instance.rallazoScore.CalculatePlayerAllScore(MovesLeft);

        LeanTween.delayedCall(1f,
            () =>
            {
                HideAllPipes();

				MusicManager.playSound("level_win");

                Singleton<GameManager>.Instance.CurrentMenu = UISetType.Global;
                {
                    EventData eventData = new EventData(EventNames.OnUISwitchNeededEvent);
                    eventData.Data["setid"] = UISetType.Global;
                    Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
                }

                EventData newEventData = new EventData(EventNames.OnOpenFormNeededEvent);
                newEventData.Data["form"] = UIConsts.FORM_ID.LEVELED_STATISTIC_WINDOW;
                Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(newEventData);
            }
        );
    }

    /// <summary>
    /// Any touch switches the board to touch mode for good. In touch mode one finger id is followed
    /// from press to release; in mouse mode button events drive the same press, release and drag
    /// handlers. START_SLIDE_ON_NO_MOUSE_DOWN lets a drag that began elsewhere start a selection.
    /// </summary>
    protected void UpdateInput()
    {
        if (!Consts.IS_TOUCH_DEVICE && Input.touchCount > 0) {
            Consts.IS_TOUCH_DEVICE = true;
        }

        if (Consts.IS_TOUCH_DEVICE) {
            if (Input.touchCount == 0)
            {
                if (_currentTouchId != Consts.NO_TOUCHES)
                {
                    _currentTouchId = Consts.NO_TOUCHES;
                    DragSlot = null;
                }
            } else {
                if (_currentTouchId == Consts.NO_TOUCHES) {
                    if (Input.touches[0].phase == TouchPhase.Began) // === start new swipe
                    {
                        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
                        Vector2 downGamePos = new Vector2(mousePosition.x, mousePosition.y);
                        _currentTouchId = Input.touches[0].fingerId;
                        LeftMouseDownByPosition(downGamePos);
                    } else if (Consts.START_SLIDE_ON_NO_MOUSE_DOWN) {
                        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
                        Vector2 downGamePos = new Vector2(mousePosition.x, mousePosition.y);
                        _currentTouchId = Input.touches[0].fingerId;
                        LeftMouseDownByPosition(downGamePos, true);
                    }
                } else {
                    foreach (Touch touch in Input.touches) {
                        var phase = touch.phase;
                        if (touch.fingerId == _currentTouchId) {
                            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(touch.position);
                            if (phase == TouchPhase.Ended) {
                                _currentTouchId = Consts.NO_TOUCHES;
                                LeftMouseUpByPosition(mousePosition);
                            } else if (DragSlot != null && ClickClick == false) {
                                TryHighlightSlot(DragSlot.UpdateSlot(mousePosition));
                            }
                            break;
                        }
                    }
                }
            }
        } else {
            Vector2 mousePositionA = Input.mousePosition;
            Vector2 mousePositionGame = Camera.main.ScreenToWorldPoint(mousePositionA);

            if (Input.GetMouseButtonDown(0)) {
                LeftMouseDownByPosition(mousePositionGame);
            } else if (Consts.START_SLIDE_ON_NO_MOUSE_DOWN && Input.GetMouseButton(0) && DragSlot == null) {
                LeftMouseDownByPosition(mousePositionGame, true);
            } else if (Input.GetMouseButtonUp(0)) {
                LeftMouseUpByPosition(mousePositionGame);
            } else if (DragSlot != null && ClickClick == false) {
                TryHighlightSlot(DragSlot.UpdateSlot(mousePositionGame));
            }
        }
    }

    /// <summary>
    /// Highlights the movable pipe under a drag and unhighlights the previous one. It does nothing
    /// when SLIDE_WITHOUT_MOUSE_UP is set or the slot is unchanged. During a forced tutorial swipe
    /// only NEEDED_A and NEEDED_B may light up.
    /// </summary>
    private void TryHighlightSlot(SSlot slot) {
        if (Consts.SLIDE_WITHOUT_MOUSE_UP) {
            return;
        }

        if (slot == _highlightedSlot) {
            return;
        }

        UnhighlightHighlighted();

        if (slot == null || slot.Pipe == null ||
            (slot.Pipe.PipeType != EPipeType.Colored
             && slot.Pipe.PipeType != EPipeType.ChangeColor
             && slot.Pipe.PipeType != EPipeType.BombCounter)
           ) {
            return;
        }

        BoardPos slotPosition = new BoardPos(slot.X, slot.Y);

        if (TutorPopup.NEEDED_A.x >= 0 && slotPosition != TutorPopup.NEEDED_A && slotPosition != TutorPopup.NEEDED_B) {
            return;
        }

        _highlightedSlot = slot;
        _highlightedSlot.Pipe.SelectPipe();
    }

    /// <summary>
    /// Ignored outside Play, while a tutorial blocker has no target, while a window is open, and
    /// during a Key run. The press reaches the slot only when it hits a pipe in a playable column.
    /// With slide-start enabled, a miss frees the touch id so a later frame can try again.
    /// </summary>
    protected virtual void LeftMouseDownByPosition(Vector2 downGamePos, bool isFromUpdate = false) {
        _delayToFieldAnimation = Consts.DELAY_TO_ANIMATION_OF_FIELD;

        if (GameState != EGameState.Play) {
            return;
        }

        if (TutorPopup.IS_BLOCKED_BY_BLOCKER && TutorPopup.NEEDED_A.x < 0) {
            return;
        }

        if (Singleton<GameManager>.Instance.GameFlow.IsSomeWindow()) {
            return;
        }

        if (_rabbitRunTime >= 0f) {
            return;
        }

        BoardPos posInd = SlotPosIn(downGamePos);

        if (TutorPopup.NEEDED_A.x >= 0 && posInd != TutorPopup.NEEDED_A && posInd != TutorPopup.NEEDED_B) {
            return;
        }

        if (IsSlotInBoard(posInd)) {
            SSlot slot = GetSlot(posInd);
            SPipe pipe = slot.Pipe;
            if (pipe) {
                slot.OnMouseDownByPosition(downGamePos, isFromUpdate);
            }
        }

        if (Consts.START_SLIDE_ON_NO_MOUSE_DOWN && DragSlot == null) {
            _currentTouchId = Consts.NO_TOUCHES;
        }
    }

    /// <summary>
    /// The release is handled by the slot being dragged, together with the slot highlighted under
    /// the finger.
    /// </summary>
    protected virtual void LeftMouseUpByPosition(Vector2 downGamePos)
    {
        _delayToFieldAnimation = Consts.DELAY_TO_ANIMATION_OF_FIELD;

        if (DragSlot != null) {
            DragSlot.OnMouseUpByPosition(downGamePos, _highlightedSlot);
        }
    }


    /// <summary>
    /// Returns the board to a neutral state: identity chip list, zero turns, reshuffles and
    /// resources, no drag, camera x at 0. It ends in Loose, so Update ignores the board until a
    /// level sets another state.
    /// </summary>
    public void Reset()
    {
        ChipsTypes = new List<int>();
        _rabbitRunTime = -1;
        _currentTouchId = Consts.NO_TOUCHES;
        
        DragSlot = null;

        for (int i = 0; i < Consts.CLASSIC_GAME_COLORS; i++)
        {
            ChipsTypes.Add(i);
        }

        _allTurns = 0;
        _reshafflesCount = 0;
        _resources = new List<long>();

        _delayToFieldAnimation = Consts.DELAY_TO_ANIMATION_OF_FIELD;

        for (int i = 0; i < Consts.CLASSIC_GAME_COLORS; i++)
        {
            _resources.Add(0);
        }

        _cameraPos = _camera.transform.position;
        _cameraPos.x = 0f;
        _camera.transform.position = _cameraPos;

        ShowDarkScreenForce();

        SetGameState(EGameState.Loose);
    }

    /// <summary>
    /// Listeners get "isforce" true, which separates a restore from a normal change.
    /// </summary>
    public void SetResourceForce(long amount, int color)
    {
        _resources[color] = amount;

        EventData eventData = new EventData(EventNames.OnResourcesChangedEvent);
        eventData.Data["isforce"] = true;
        Singleton<GameManager>.Instance.EventManager.CallOnResourcesChangedEvent(eventData);
    }

    public void SetResource(long amount, int color)
    {
        _resources[color] = amount;

        EventData eventData = new EventData(EventNames.OnResourcesChangedEvent);
        eventData.Data["isforce"] = false;
        Singleton<GameManager>.Instance.EventManager.CallOnResourcesChangedEvent(eventData);
    }

    /// <summary>
    /// A colour index outside the resource list falls back to 0. The new sum is taken now but
    /// written only after the add-points effect, so the displayed total changes when the effect
    /// lands.
    /// </summary>
    public void AddResource(long amount, EPipeType pipeType, int color, Vector3 pos)
    {
        if (color >= _resources.Count) {
            color = 0;
        }

        long sum = _resources[color] + amount;

        if (Consts.SHOW_ADD_POINTS_ANIMATION) {
            pos = ConvertPositionFromLocalToScreenSpace(pos);

            EventData eventData = new EventData(EventNames.OnShowAddResourceEffect);
            eventData.Data["x"] = pos.x;
            eventData.Data["y"] = pos.y;
            eventData.Data["type"] = pipeType;
            eventData.Data["color"] = color;
            eventData.Data["amount"] = amount;
            Singleton<GameManager>.Instance.EventManager.CallOnShowAddResourceEffect(eventData);

            LeanTween.delayedCall(Consts.ADD_POINTS_EFFECT_TIME, () => {
                SetResource(sum, color);
            });
        } else {
            SetResource(sum, color);
        }
    }

    /// <summary>
    /// Clamps at zero: removing 8 from 5 stores 0.
    /// </summary>
    public void RemoveResource(long amount, int color)
    {
        if (color >= _resources.Count) {
            color = 0;
        }

        long sum = _resources[color] - amount;
        if (sum < 0) {
            sum = 0;
        }
        SetResource(sum, color);
    }

    /// <summary>
    /// Only endless games score matches; other modes get -1 and nothing is added.
    /// </summary>
    public long AddResourceForMatch(int color, Vector3 pos)
    {
        if (GameType != EGameType.Endless) {
            return -1;
        }
        long points = Consts.POINTS_FOR_MATCH;            
        AddResource(points, EPipeType.Colored, color, pos);
        return points;
    }

    public long GetResourceAmount(int color)
    {
        return _resources[color];
    }

    public long GetTotalPoints() {
        long res = 0;
        for (int i = 0; i < _resources.Count; i++) {
            res += _resources[i];
        }

        return res;
    }

    public bool IsLoose()
    {
        return GameState == EGameState.Loose;
    }

    public bool IsPause()
    {
        return GameState == EGameState.Pause;
    }

    /// <summary>
    /// Random.Range with ints excludes its upper bound, so this picks one of the first ColorsCount
    /// chip types; ChipsTypes must hold at least ColorsCount entries. With ColorsCount 3 and
    /// ChipsTypes [4,1,2,...] it returns 4, 1 or 2.
    /// </summary>
    public int GetRandomColor()
    {
        return ChipsTypes[UnityEngine.Random.Range(0, ColorsCount)];
    }

    public int GetColorsCount()
    {
        return ColorsCount;
    }

    /// <summary>
    /// Pauses input, updates the last-carrot help before the counters change, counts the turn and
    /// spends a move or advances the endless queue. It then announces the turn and runs CheckBoard
    /// by name, so RestartGame can stop it.
    /// </summary>
    public IEnumerator OnTurnWasMade()
    {
        SetGameState(EGameState.Pause);

        TryLastCarrotHelp();

        UpdateSteps();

        if (_universalPipeNeeded) {
            yield return new WaitForSeconds(0.75f);
        }

        _allTurns++;

        Singleton<GameManager>.Instance.Player.EndlessStraightCarrotsCounter++;

        if (GameType == EGameType.Leveled) {
            if (MovesLeft > 0) {
                MovesLeft--;
            } else {
                AdditionalMovesLeft--;
                Singleton<GameManager>.Instance.Player.RemoveAdditionalMove();
            }
        } else {
            EndlessQueue.OnTurnWasMade();
        }

        EventData eventData = new EventData(EventNames.OnPreTurnWasMadeEvent);
        eventData.Data["turnsmade"] = _allTurns;
        Singleton<GameManager>.Instance.EventManager.CallOnPreTurnWasMadeEvent(eventData);

        _showNextQueue = true;
        yield return StartCoroutine("CheckBoard");
    }

    /// <summary>
    /// Resolves the board after a turn or booster. Row states are taken before any Key runs. A win
    /// skips the queue and the falling; otherwise the queue may advance and fall passes repeat
    /// until nothing moves. New Key and KeyHole pairs may then be added and settled, and the turn
    /// ends with the post-turn event and the loss check.
    /// </summary>
    public IEnumerator CheckBoard() {
        float adelay = 0f;

        //CHECK OLD ROW STATES
        _rowsStates = GetRowsStates();

        // TryKeyWorkCoroutine reads the _rowsStates just stored, so Keys run only along rows that
        // were open before any falling.
        yield return StartCoroutine("TryKeyWorkCoroutine");

        bool isWin = false;

        if (GameType == EGameType.Leveled && CheckLeveledWinCondition()) {
            isWin = true;
        } else if (_showNextQueue) {
            yield return StartCoroutine(AQueuePanel.ShowNext(false));
        }

        bool wasFall = false;

        if (!isWin) {
            // Each pass resets the Felt flags so no pipe moves twice, drops rows and moves pipes
            // into holes. It waits for the longest animation, and a pass in which nothing moved
            // ends the loop.
            yield return new WaitForSeconds(0.3f);

            do {
                _rowsStates = GetRowsStates();
                MarkPipesAsNonFelt();

                adelay = TryFallPipes(_rowsStates);
                bool needFallSound = adelay > 0;

                Vector2 adelay2vector = TryFallPipesToHoles();
                // Both hole delays are taken as absolute values because TryFallPipesToHoles may
                // return them negative.
                float adelay2 = Mathf.Max(Mathf.Abs(adelay2vector.x), Mathf.Abs(adelay2vector.y));
                needFallSound = needFallSound || Mathf.Abs(adelay2vector.x) > 0;

                bool needFallSoundUp = Mathf.Abs(adelay2vector.y) > 0f;

                adelay = Mathf.Max(adelay, adelay2);

                if (needFallSound) {
                    // Sounds are scheduled 0.3 seconds before the pass wait ends.
                    LeanTween.delayedCall(adelay - 0.3f, () => {
                        MusicManager.playSound("stone_felt");
                    });
                    wasFall = true;
                }

                if (needFallSoundUp) {
                    LeanTween.delayedCall(adelay - 0.3f, () => {
                        MusicManager.playSound("balloon_felt");
                    });
                }

                UpdateSteps();

                yield return new WaitForSeconds(adelay);
            } while (adelay > 0);
        }

        bool somethingWasAdded = false;
        // One attempt per KeyHole reached this turn, counted only in endless games.
        for (int i = 0; i < _carrotsTaken; i++) {
            bool addedNew = EndlessQueue.TryAddNewRabbitAndCarrot(true);
            somethingWasAdded = addedNew || somethingWasAdded;
            if (addedNew) {
                UpdateSteps();
            }
        }

        // An endless turn in which nothing fell gets one more chance to add a Key and KeyHole.
        if (GameType == EGameType.Endless) {
            if (!wasFall) {
                bool rabbitadded = EndlessQueue.TryAddNewRabbitAndCarrot(false);
                somethingWasAdded = rabbitadded || somethingWasAdded;
                if (rabbitadded) {
                    UpdateSteps();
                }
                yield return new WaitForSeconds(0.25f);
            }
        }

        // Newly added pieces can open gaps, so the fall loop runs again, here updating steps after
        // each wait.
        if (somethingWasAdded && !isWin) {
            do {
                _rowsStates = GetRowsStates();
                MarkPipesAsNonFelt();

                adelay = TryFallPipes(_rowsStates);
                bool needFallSound = adelay > 0;

                Vector2 adelay2vector = TryFallPipesToHoles();
                float adelay2 = Mathf.Max(Mathf.Abs(adelay2vector.x), Mathf.Abs(adelay2vector.y));
                needFallSound = needFallSound || Mathf.Abs(adelay2vector.x) > 0;
                bool needFallSoundUp = Mathf.Abs(adelay2vector.y) > 0;

                adelay = Mathf.Max(adelay, adelay2);

                if (needFallSound) {
                    LeanTween.delayedCall(adelay - 0.3f, () => {
                        MusicManager.playSound("stone_felt");
                    });
                    wasFall = true;
                }

                if (needFallSoundUp) {
                    LeanTween.delayedCall(adelay - 0.3f, () => {
                        MusicManager.playSound("balloon_felt");
                    });
                }

                yield return new WaitForSeconds(adelay);
                UpdateSteps();
            } while (adelay > 0);
        }

        

        EventData eventData = new EventData(EventNames.OnTurnWasMadeEvent);
        eventData.Data["turnsmade"] = _allTurns;
        Singleton<GameManager>.Instance.EventManager.CallOnTurnWasMadeEvent(eventData);

        UpdateSteps();

        CheckIfLoose();

        yield break;
    }

    /// <summary>
    /// Levelled games only. It looks at the KeyHoles in the right column and keeps a pair only when
    /// the board can be cleared with one specific pair of coloured pipes. Several holes,
    /// non-adjacent hole rows, or rows holding other pieces turn the help off. Each qualifying turn
    /// raises Value, until GenerateNextMove starts forcing that pair.
    /// </summary>
    private void TryLastCarrotHelp() {
        if (!Consts.USE_LAST_CARROT_HELP || GameType == EGameType.Endless) {
            ClearLastCarrotHelpCounter();
            return;
        }

        bool firstIsGood = false;

        List<SSlot> foundHoles = new List<SSlot>();
        for (int y = 0; y < 8; y++) {
            SSlot possibleHole = GetSlot(6, y);

            if (possibleHole.Pipe != null && possibleHole.Pipe.PipeType == EPipeType.KeyHole) {
                foundHoles.Add(possibleHole);
            }
        }

        if (foundHoles.Count > 2) {
            ClearLastCarrotHelpCounter();
            return;
        }

        // Two holes must lie in neighbouring rows, for example rows 3 and 4.
        if (foundHoles.Count == 2 && Mathf.Abs(foundHoles[0].Y - foundHoles[1].Y) != 1) {
            ClearLastCarrotHelpCounter();
            return;
        }

        Dictionary<string, List<SSlot>> possibleCombinationCounter = new Dictionary<string, List<SSlot>>();
        List<int> dirs = new List<int>();
        dirs.Add(-1);
        dirs.Add(1);

        for (int holeIter = 0; holeIter < foundHoles.Count; holeIter++) {
            int y = foundHoles[holeIter].Y;

            List<SSlot> foundColoredPipesNearHole = new List<SSlot>();

            for (int x = 1; x <= WIDTH - 2; x++) { //computer can use only 5 pipes
                SSlot tempSlot = GetSlot(x, y);

                if (tempSlot.Pipe) {
                    if (tempSlot.Pipe.PipeType == EPipeType.Colored) {
                        foundColoredPipesNearHole.Add(tempSlot);
                    } else if (tempSlot.Pipe.PipeType == EPipeType.Blocker && tempSlot.Pipe.IsFallToHole()) {
                        List<SSlot> onePipeCapturedByFallingBlocker = new List<SSlot>();

                        SSlot tempSlotAbove = null;

                        // The bottom row has no row under it to clear.
                        for (int xAbove = 1; xAbove < WIDTH && y > 0; xAbove++) {
                            tempSlotAbove = GetSlot(xAbove, y - 1);

                            if (tempSlotAbove.Pipe && tempSlotAbove.Pipe.PipeType == EPipeType.Colored) {
                                onePipeCapturedByFallingBlocker.Add(tempSlotAbove);
                            }
                        }

                        if (onePipeCapturedByFallingBlocker.Count < 3) {
                            for (int i = 0; i < onePipeCapturedByFallingBlocker.Count; i++) {
                                foundColoredPipesNearHole.Add(onePipeCapturedByFallingBlocker[i]);
                            }
                        } else {
                            ClearLastCarrotHelpCounter();
                            return;
                        }
                    } else {
                        ClearLastCarrotHelpCounter();
                        return;
                    }
                }
            }

            // A hole row may hold at most two coloured pipes, and only one when there are two
            // holes.
            if (foundColoredPipesNearHole.Count > 2 || (foundColoredPipesNearHole.Count > 1 && foundHoles.Count > 1)) {
                ClearLastCarrotHelpCounter();
                return;
            }

            if (foundColoredPipesNearHole.Count == 2) {
                // Two pipes in one row must be neighbours; columns 2 and 4 end the help.
                if (Mathf.Abs(foundColoredPipesNearHole[0].X - foundColoredPipesNearHole[1].X) > 1) {
                    ClearLastCarrotHelpCounter();
                    return;
                }

                SSlot slotOne = foundColoredPipesNearHole[0];
                SSlot slotTwo = foundColoredPipesNearHole[1];

                // Ids are built from the smaller value first. Pipes at columns 2 and 3 give "2_3"
                // in either order, and pipes in one column at rows 3 and 4 give "_3_4".
                string secondId = string.Empty;

                // SORT FOR IDS: 2_3 = 3_2, BUT 1_2 != 2_1
                if (slotOne.X < slotTwo.X) {
                    secondId = slotOne.X + "_" + slotTwo.X;
                } else if (slotTwo.X < slotOne.X) {
                    secondId = slotTwo.X + "_" + slotOne.X;
                } else if (slotOne.Y < slotTwo.Y) {
                    secondId += "_" + slotOne.Y + "_" + slotTwo.Y;
                } else if (slotTwo.Y < slotOne.Y) {
                    secondId += "_" + slotTwo.Y + "_" + slotOne.Y;
                }

                List<SSlot> pair = new List<SSlot>();
                pair.Add(slotOne);
                pair.Add(slotTwo);
                possibleCombinationCounter.Add(secondId, pair);
            } else if (foundColoredPipesNearHole.Count == 1) {
                // A lone pipe in a hole row is paired with a coloured pipe directly below or above
                // it.
                SSlot slotOne = foundColoredPipesNearHole[0];
                BoardPos idOne = new BoardPos(slotOne.X, slotOne.Y);

                for (int i = 0; i < dirs.Count; i++) {
                    if (firstIsGood) {
                        break;
                    }

                    BoardPos tempPos = new BoardPos(idOne.x, idOne.y + dirs[i]);

                    if (IsSlotInBoard(tempPos)) {
                        SSlot slotTwo = GetSlot(tempPos);

                        if (slotTwo.Pipe != null && slotTwo.Pipe.PipeType == EPipeType.Colored) {
                            string secondId = string.Empty;

                            // SORT FOR IDS: 2_3 = 3_2, BUT 1_2 != 2_1
                            if (slotOne.X < slotTwo.X) {
                                secondId = slotOne.X + "_" + slotTwo.X;
                            } else if (slotTwo.X < slotOne.X) {
                                secondId = slotTwo.X + "_" + slotOne.X;
                            } else if (slotOne.Y < slotTwo.Y) {
                                secondId += "_" + slotOne.Y + "_" + slotTwo.Y;
                            } else if (slotTwo.Y < slotOne.Y) {
                                secondId += "_" + slotTwo.Y + "_" + slotOne.Y;
                            }

                            // Reaching an id already stored means the pair serves both hole rows.
                            // It becomes the only entry, and the remaining directions and holes
                            // stop searching.
                            if (!possibleCombinationCounter.ContainsKey(secondId)) {
                                List<SSlot> pair = new List<SSlot>();
                                pair.Add(slotOne);
                                pair.Add(slotTwo);
                                possibleCombinationCounter.Add(secondId, pair);
                            } else { //PERFECT happend here
                                possibleCombinationCounter.Clear();
                                List<SSlot> pair = new List<SSlot>();
                                pair.Add(slotOne);
                                pair.Add(slotTwo);
                                possibleCombinationCounter.Add(secondId, pair);
                                firstIsGood = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        // With two holes only a shared pair counts; with one hole any pair found is enough.
        if (foundHoles.Count > 1) {
            if (!firstIsGood) {
                ClearLastCarrotHelpCounter();
                return;
            } else {
                if (possibleCombinationCounter.Count == 0) {
                    ClearLastCarrotHelpCounter();
                    return;
                }
            }
        } else {
            if (possibleCombinationCounter.Count == 0) {
                ClearLastCarrotHelpCounter();
                return;
            }
        }

        // -1 becomes 0 on the first qualifying turn, and each further one adds 1.
        if (_lastCarrotHelpPossibleAim.Value < 0) {
            _lastCarrotHelpPossibleAim.Value = 0;
        } else {
            _lastCarrotHelpPossibleAim.Value++;
        }

        // The colours are read now, so the forced queue pair matches the pipes that are on the
        // board at this point.
        List<List<SSlot>> slotCombinations = possibleCombinationCounter.ToKVPList().Values;
        List<SSlot> chosenPair = slotCombinations[0];

        _lastCarrotHelpPossibleAim.Slots.Clear();
        _lastCarrotHelpPossibleAim.Slots.Add(chosenPair[0]);
        _lastCarrotHelpPossibleAim.Slots.Add(chosenPair[1]);

        _lastCarrotHelpPossibleAim.Colors.x = chosenPair[0].Pipe.AColor;
        _lastCarrotHelpPossibleAim.Colors.y = chosenPair[1].Pipe.AColor;
    }

    private void ClearLastCarrotHelpCounter() {
        _lastCarrotHelpPossibleAim.Value = -1;
        _lastCarrotHelpPossibleAim.Colors.x = -1;
        _lastCarrotHelpPossibleAim.Colors.y = -1;
        _lastCarrotHelpPossibleAim.Slots.Clear();
    }

    /// <summary>
    /// Clears the Felt flag on every pipe, edge columns included, before a fall pass.
    /// TryFallPipesToHoles relies on the flags to move each pipe at most once per pass.
    /// </summary>
    private void MarkPipesAsNonFelt() {
        for (int j = 0; j < HEIGHT; j++) {
            for (int i = 0; i < WIDTH; i++)
            {
                if (Slots[i, j].Pipe != null) {
                    Slots[i, j].Pipe.Felt = false;
                }
            }
        }
    }

    /// <summary>
    /// Starts a run for each Key in column 0 whose row state is 0. The row's steps are hidden in a
    /// stagger, and RunToSlot sends the Key towards the right column. The game pauses until the run
    /// ends or a tap skips it, then the skipped runs are finished on the spot and _rabbitRunTime
    /// returns to -1.
    /// </summary>
    private IEnumerator TryKeyWorkCoroutine()
    {
        UpdateSteps();

        List<Pipe_Key> runningRabbits = new List<Pipe_Key>();
        _carrotsTaken = 0;

        EPipeType pipeTypeUsed = EPipeType.None;

        float adelay = 0f;
        int bunnyHolesUsed = 0;
        int carrotsUsed = 0;

        List<SStep> steps = new List<SStep>();

        for (int j = 0; j < HEIGHT; j++)
        {
            if (_rowsStates[j] == 0)
            {
                SSlot keySlot = Slots[0, j];
                SPipe keyPipe = keySlot.Pipe;
                if (keyPipe != null && keyPipe.PipeType == EPipeType.Key)
                {                    
                    SSlot carrotSlot = GetSlot(6, j);

                    Pipe_Key tempKeyPipe = (Pipe_Key)keyPipe;
                    runningRabbits.Add(tempKeyPipe);

                    List<SStep> rabbitsSteps = RemoveStepsFromRow(j);
                    steps.AddRange(rabbitsSteps);

                    EPipeType pt = tempKeyPipe.RunToSlot(keySlot, carrotSlot);
                    // In endless games each KeyHole reached adds to _carrotsTaken, which
                    // CheckBoard turns into new pieces.
                    if (pt == EPipeType.KeyHole) {
                        carrotsUsed++;
                        if (GameType == EGameType.Endless) {
                            _carrotsTaken++;
                        }
                    } else if (pt == EPipeType.BunnyHole) {
                        bunnyHolesUsed++;
                    }

                    // Keeps the strongest outcome of the turn: BunnyHole over KeyHole over
                    // anything else.
                    if (pipeTypeUsed == EPipeType.None) {
                        pipeTypeUsed = pt;
                    } else if (pt == EPipeType.BunnyHole) {
                        pipeTypeUsed = pt;
                    } else if (pt == EPipeType.KeyHole && pipeTypeUsed != EPipeType.BunnyHole) {
                        pipeTypeUsed = pt;
                    }
                }
            }
        }

        if (carrotsUsed >= 2) {
            Singleton<GameManager>.Instance.Achievements.IncrementAchievement(GPGSIds.achievement_two_carrots, 1);
        }

        if (carrotsUsed >= 1 && bunnyHolesUsed >= 1) {
            Singleton<GameManager>.Instance.Achievements.IncrementAchievement(GPGSIds.achievement_bunnyhole_and_carrot, 1);
        }

        // The pause applies only if some run ended on a piece, so a turn with no running Key does
        // not wait.
        if (pipeTypeUsed != EPipeType.None)
        {
            SetGameState(EGameState.Pause);

            adelay = Consts.KEY_PIPE_MOVE_TIME;
            yield return StartCoroutine(WaitForRabbitsCoroutine(adelay));

            if (_rabbitRunTime != Consts.SKIP_RUNNING)
            {
                yield return new WaitForSeconds(0.2f);
            }
        }

        // A skip hides the collected steps at once, finishes every run and clears the slot each
        // Key now occupies.
        if (_rabbitRunTime == Consts.SKIP_RUNNING) {
            _rabbitRunTime = -1f;

            RemoveStepsForce(steps);

            for (int i = 0; i < runningRabbits.Count; i++) {
                runningRabbits[i].SkipRunning();
                GetSlot(runningRabbits[i].X, runningRabbits[i].Y).Pipe = null;
            }

            yield return new WaitForSeconds(0.1f);

            runningRabbits.Clear();
        }

        _rabbitRunTime = -1f;
    }

    /// <summary>
    /// Ticks the countdown each frame and clamps it at 0. The loop ends when the value becomes
    /// NO_RUNNING or SKIP_RUNNING.
    /// </summary>
    private IEnumerator WaitForRabbitsCoroutine(float atime)
    {
        _rabbitRunTime = atime;
        
        do {
            yield return null;
            if (_rabbitRunTime > 0) {
                _rabbitRunTime -= Time.deltaTime;
                if (_rabbitRunTime < 0) {
                    _rabbitRunTime = 0;
                }
            }
        } while (_rabbitRunTime != Consts.NO_RUNNING && _rabbitRunTime != Consts.SKIP_RUNNING);
    }

    /// <summary>
    /// A level is won when no Key remains in the left column and no KeyHole in the right column;
    /// BunnyHoles do not count.
    /// </summary>
    public bool CheckLeveledWinCondition()
    {
        for (int j = 0; j < HEIGHT; j++)
        {
            SPipe leftPipe = Slots[0, j].Pipe;
            if (leftPipe != null && leftPipe.PipeType == EPipeType.Key)
            {
                return false;
            }

            SPipe rightPipe = Slots[WIDTH - 1, j].Pipe;
            if (rightPipe != null && rightPipe.PipeType == EPipeType.KeyHole)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rates each row by its playable columns. Any pipe marks the row THIS_ROW_NOT_EMPTY, but an
    /// immovable Blocker marks it THIS_ROW_NOT_EMPTY_FROM_BLOCKER and stops the scan. A row holding
    /// a Colored pipe then an immovable Blocker therefore ends as FROM_BLOCKER.
    /// </summary>
    private List<int> GetRowsStates()
    {
        List<int> res = new List<int>();

        for (int j = 0; j < HEIGHT; j++) {
            res.Add(Consts.THIS_ROW_EMPTY);
        }

        int wInt = 1;
        int wMax = WIDTH - 2;
        for (int j = 0; j < HEIGHT; j++) {
            for (int i = wInt; i <= wMax; i++)
            {
                if (Slots[i, j].Pipe != null) {
                    if (Slots[i, j].Pipe.PipeType == EPipeType.Blocker)
                    {
                        if (Slots[i, j].Pipe.IsMovable())
                        {
                            res[j] = Consts.THIS_ROW_NOT_EMPTY;
                        }
                        else
                        {
                            res[j] = Consts.THIS_ROW_NOT_EMPTY_FROM_BLOCKER;
                            break;
                        }
                    }
                    else
                    {
                        res[j] = Consts.THIS_ROW_NOT_EMPTY;
                    }
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Works bottom to top on rows whose state is 0. The top row gets new pipes from above the
    /// board, and a row under an immovable Blocker gets new pipes from the blocker row. Otherwise
    /// the row above moves down one row and is marked THIS_ROW_EMPTY in this list. Only one row
    /// step is done per call; CheckBoard repeats the calls.
    /// </summary>
    private float TryFallPipes(List<int> rowsStates) {
        float adelay = 0f;

        int newRowDisplacement = 1;
        for (int i = 0; i < HEIGHT; i++) {
            if (rowsStates[i] == 0) {
                int toRow = i + 1;
                if (toRow == HEIGHT) {
                    if (PipesFalls)
                        adelay = Mathf.Max(adelay, DropNewPipesToRow(i, newRowDisplacement, Consts.NEW_PIPES_DONT_FALL_FROM_BLOCKER));
                } else if (rowsStates[toRow] == Consts.THIS_ROW_NOT_EMPTY_FROM_BLOCKER) {
                    if (PipesFalls)
                        adelay = Mathf.Max(adelay, DropNewPipesToRow(i, newRowDisplacement, -toRow));
                } else if (rowsStates[toRow] == Consts.THIS_ROW_NOT_EMPTY) {
                    rowsStates[toRow] = Consts.THIS_ROW_EMPTY;
                    adelay = Mathf.Max(adelay, DropPipesToRow(i, toRow));
                }
            }
        }

        return adelay;
    }

    /// <summary>
    /// Moves pipes that go through holes. Endless games also scan the edge columns. The first pass
    /// runs bottom-up for pipes moving down, the second top-down for pipes moving up, so a moved
    /// pipe lands in a row already scanned. Returns the down and up delays; both stay negative
    /// unless some pipe moved into another slot.
    /// </summary>
    private Vector2 TryFallPipesToHoles()
    {
        float lag = -1f;
        Vector2 adelay = Vector2.zero;
        int wInt = 0;
        int wMax = WIDTH - 1;

        if (GameType == EGameType.Leveled)
        {
            wInt = 1;
            wMax = WIDTH - 2;
        }

        // HOLES 
        for (int j = 0; j < HEIGHT; j++)
        {
            for (int i = wInt; i <= wMax; i++)
            {
                SSlot tempSlot = GetSlot(i, j);
                if (tempSlot)
                {
                    SPipe pipe = tempSlot.Pipe;
                    if (pipe && !pipe.Felt)
                    {
                        if (pipe.IsFallToHole() || pipe.IsFallFromBoard())
                        {
                            int jnext = j - 1;

                            if (jnext < 0)
                            {
                                // At the bottom row only pipes that leave the board are removed; a
                                // pipe that only falls into holes stays.
                                if (pipe.IsFallFromBoard())
                                {
                                    pipe = tempSlot.TakePipe();
                                    pipe.Felt = true;
                                    pipe.PlayRemoveFromBoardAnimation();

                                    adelay.x = Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
                                }
                            }
                            else if (pipe.IsFallToHole()) {
                                SSlot nextSlot = GetSlot(i, jnext);
                                if (nextSlot.Pipe == null)
                                {
                                    lag = 1f;
                                    pipe.Felt = true;
                                    pipe = tempSlot.TakePipe();
                                    pipe.FallPipe(nextSlot);

                                    adelay.x = Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
                                }
                            }
                        }
                    }
                }
            }
        }

        for (int j = HEIGHT - 1; j >= 0; j--)
        {
            for (int i = wInt; i <= wMax; i++)
            {
                SSlot tempSlot = GetSlot(i, j);
                if (tempSlot)
                {
                    SPipe pipe = tempSlot.Pipe;
                    if (pipe && !pipe.Felt)
                    {
                        if (pipe.IsFallToHoleUp() || pipe.IsFallFromBoardUp())
                        {
                            int jnext = j + 1;

                            if (jnext >= HEIGHT)
                            {
                                if (pipe.IsFallFromBoardUp())
                                {
                                    pipe = tempSlot.TakePipe();
                                    pipe.Felt = true;
                                    pipe.PlayRemoveFromBoardAnimationUp();

                                    adelay.y = Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
                                }
                            }
                            else if (pipe.IsFallToHoleUp()) {
                                SSlot nextSlot = GetSlot(i, jnext);
                                SPipe nextPipe = nextSlot.Pipe;
                                if (nextPipe == null)
                                {
                                    lag = 1f;
                                    pipe = tempSlot.TakePipe();
                                    pipe.Felt = true;

                                    pipe.FallPipeUp(nextSlot);

                                    adelay.y = Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
                                } else if (!nextPipe.Felt && nextPipe.PipeType == EPipeType.Blocker) {
                                    pipe = tempSlot.TakePipe();
                                    nextPipe = nextSlot.TakePipe();

                                    pipe.FallPipeUp(nextSlot);
                                    nextPipe.FallPipe(tempSlot);

                                    pipe.Felt = true;
                                    nextPipe.Felt = true;

                                    adelay.x = Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
                                    adelay.y = adelay.x;
                                }
                            }
                        }
                    }
                }
            }
        }

        return adelay * lag;
    }

    /// <summary>
    /// The parameters are named backwards from the call: pipes of the second row, the upper one,
    /// move into the first. Empty cells are skipped, and the full fall delay is returned even if
    /// nothing moved.
    /// </summary>
    private float DropPipesToRow(int toRow, int fromRow)
    {
        for (int i = 1; i < WIDTH - 1; i++)
        {
            SSlot nextSlot = GetSlot(i, toRow);
            SSlot tempSlot = GetSlot(i, fromRow);
            SPipe pipe = tempSlot.TakePipe();

            if (pipe != null)
            {
                pipe.Felt = true;
                pipe.FallPipe(nextSlot);
            }
        }

        return Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
    }

    /// <summary>
    /// Makes one pipe per playable column: random colours in levelled games, or the next five from
    /// EndlessQueue in endless games. Pipes start at the top row, or at row |fallFromBlocker| when
    /// that argument is negative. With any value that is not negative they start PIPE_SIZE *
    /// newRowDisplacement above the top row, then fall into toRow.
    /// </summary>
    private float DropNewPipesToRow(int toRow, int newRowDisplacement, int fallFromBlocker)
    {
        List<SPipe> createdPipes = null;

        if (GameType == EGameType.Leveled) {
            createdPipes = new List<SPipe>();
            for (int i = 1; i < WIDTH - 1; i++) {
                SPipe tempPipe = CreatePipe(EPipeType.Colored, 0, GetRandomColor());
                createdPipes.Add(tempPipe);
            }
        } else {
            createdPipes = EndlessQueue.CreateNextPipesForEndlessGame();
        }

        for (int i = 1; i < WIDTH - 1; i++)
        {
            SPipe pipe = createdPipes[i - 1];
            Vector3 vpos = Vector3.zero;

            PipePos(ref vpos, i, HEIGHT - 1);
            if (fallFromBlocker < 0) {
                PipePos(ref vpos, i, Mathf.Abs(fallFromBlocker));
            } else {
                vpos.y += Consts.PIPE_SIZE * newRowDisplacement;
            }

            pipe.transform.position = vpos;
            pipe.PlayAddAnimation();

            if (pipe != null)
            {
                SSlot nextSlot = GetSlot(i, toRow);
                pipe.FallPipe(nextSlot);
            }
        }

        return Consts.PIPES_FALL_TIME + Consts.JELLY_EFFECT_TIME;
    }

    /// <summary>
    /// True when the two colours match the queue pair in either order; IsSameColors lets a
    /// universal colour match anything.
    /// </summary>
    private bool IsCorrectMatch(int colorA, int colorB)
    {
        return IsSameColors(AQueuePanel.Pipes[0].AColor, colorA) && IsSameColors(AQueuePanel.Pipes[1].AColor, colorB) ||
                IsSameColors(AQueuePanel.Pipes[0].AColor, colorB) && IsSameColors(AQueuePanel.Pipes[1].AColor, colorA);
    }

    private bool IsSameColors(int colorA, int colorB) {
        if (colorA == colorB || colorA == Consts.UNIVERSAL_PIPE_COLOR || colorB == Consts.UNIVERSAL_PIPE_COLOR){
            return true;
        }
        return false;
    } 

    /// <summary>
    /// Resolves a drag from DragSlot onto slot. Non-movable pipes are rejected. With Swap2
    /// selected, the two pipes swap whatever their distance. Pipes that are not next to each other
    /// return 0 and keep the selection. A neighbouring pair that misses the queue colours pauses
    /// briefly and deselects; a correct pair is removed, scored and starts a turn.
    /// </summary>
    public int TryMatch(SSlot slot) {
        if (slot == null || DragSlot == null || DragSlot.Pipe == null || slot.Pipe == null) {
            return Consts.WRONG_MATCH_NO_MATCH;
        }

        if (DragSlot.Pipe.PipeType != EPipeType.Colored
         && DragSlot.Pipe.PipeType != EPipeType.ChangeColor
         && DragSlot.Pipe.PipeType != EPipeType.BombCounter) {
            DragSlot.Pipe.UnselectPipe();
            DragSlot = null;
            return Consts.WRONG_MATCH_NO_MATCH;
        }

        if (slot.Pipe.PipeType != EPipeType.Colored 
         && slot.Pipe.PipeType != EPipeType.ChangeColor
         && slot.Pipe.PipeType != EPipeType.BombCounter) {
            return Consts.WRONG_MATCH_NO_MATCH;
        }

        DragSlot.Pipe.SelectPipe();

        if (SelectedBooster != null && SelectedBooster.BoosterType == EBoosterType.Swap2) {
            SwapTwoPipesInSlots(slot, DragSlot);
            DragSlot = null;
            return Consts.WRONG_MATCH_NO_MATCH;
        }

        // Adjacency is Manhattan distance 1: (2,3) and (3,3) pass, and the diagonal (3,4) scores 2
        // and fails.
        bool isNear = Mathf.Abs(slot.X - DragSlot.X) + Mathf.Abs(slot.Y - DragSlot.Y) == 1;

        if (!isNear) {
            return 0;
        }

        bool isNotCorrect = !IsCorrectMatch(DragSlot.Pipe.AColor, slot.Pipe.AColor);

        _tutorPopup.SetCorrectMatchWasMade();

        if (isNotCorrect) {
            SetGameState(EGameState.Pause);
            MusicManager.playSound("WrongCombination");

            LeanTween.delayedCall(0.25f, () => {
                DragSlot.Pipe.UnselectPipe();
                DragSlot = null;
                slot.Pipe.UnselectPipe();
                UnsetPause();

                // The wrong-match tutorial points at the pair that IsMovesExists stored, and only
                // outside endless games.
                if (GameType != EGameType.Endless && Singleton<GameManager>.Instance.Player.ShowWrongTutor && _possibleMatch.Count == 2) {
                    _tutorPopup.SetForceSwipePosesForTutor("WRONG_MATCH_TUTOR", _possibleMatch);
                    _tutorPopup.ShowTutorPopup("WRONG_MATCH_TUTOR");
                }
            });

            return Consts.WRONG_MATCH_NO_MATCH;
        } else {
            LeanTween.delayedCall(Consts.MATCH_TIME - 0.1f,
                                  () => {
                                      MusicManager.playSound("pipe_pop");
                                  });

            SPipe pipeA = DragSlot.TakePipe();
            pipeA.PlayMatchAnimation();

            SPipe pipeB = slot.TakePipe();            
            pipeB.PlayMatchAnimation();

            Vector3 pos2 = new Vector3((pipeA.transform.position.x + pipeB.transform.position.x) / 2f,
                                        (pipeA.transform.position.y + pipeB.transform.position.y) / 2f,
                                        PipeZ);

            // Both pipes are already out of their slots, so the push effect moves only the pipes
            // around them.
            PlayBlowEffect(pos2);

            if (Consts.ADD_POINTS_FOR_MATCH) {
                AddResourceForMatch(pipeA.AColor, pos2);
            }

            _universalPipeNeeded = false;

            DragSlot = null;
            StartCoroutine("OnTurnWasMade");

            return Consts.RIGHT_MATCH;
        }
    }

    /// <summary>
    /// Spends one Swap2 booster, clamped at 0, and exchanges two pipes in their slots. Each pipe is
    /// drawn at the other's position and at PipeZForMatch depth so it passes above the board, then
    /// tweens home. Completion snaps it to its saved PipeZ position; the second completion hides
    /// the tutorial and re-checks the board.
    /// </summary>
    private void SwapTwoPipesInSlots(SSlot slotA, SSlot slotB) {
        Singleton<GameManager>.Instance.Analytics.AnalyticsPowerupUsed((int)(EBoosterType.Swap2), Singleton<GameManager>.Instance.Player.CurrentLevel + 1, MovesLeft);

        SetGameState(EGameState.Pause);
        SelectedBooster.OnBoosterUsed();

        int amountNew = Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.Swap2)];
        amountNew--;
        if (amountNew < 0) {
            amountNew = 0;
        }
        Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.Swap2)] = amountNew;

        EventData eventData = new EventData(EventNames.OnBoosterAmountChangedEvent);
        eventData.Data["booster_type"] = EBoosterType.Swap2;
        Singleton<GameManager>.Instance.EventManager.CallOnBoosterAmountChangedEvent(eventData);

        MusicManager.playSound("Swipe_powerup");

        SPipe pipeA = slotA.TakePipe();
        SPipe pipeB = slotB.TakePipe();

        pipeA.UnselectPipe();
        pipeB.UnselectPipe();

        slotB.SetPipe(pipeA, false);
        pipeA.SetTopLayer();
        slotA.SetPipe(pipeB, false);
        pipeB.SetTopLayer();

        PipePos(ref _posAswap, pipeA.X, pipeA.Y);
        PipePos(ref _posBswap, pipeB.X, pipeB.Y);

        _posAFinalSwap = _posAswap;
        _posBFinalSwap = _posBswap;

        _posAswap.z = PipeZForMatch - 0.01f;
        _posBswap.z = PipeZForMatch;

        pipeA.transform.position = _posBswap;
        pipeB.transform.position = _posAswap;

        _posAswap.z = _posBswap.z;

        LeanTween.move(pipeA.gameObject, _posAswap, Consts.BOOSTER_SWAP2_TIME * 3f).setEase(LeanTweenType.easeInOutBack)
                                .setOnComplete(() => {
                                    pipeA.transform.position = _posAFinalSwap;
                                    pipeA.UpdateLayers(pipeA.Y);
                                });

        LeanTween.move(pipeB.gameObject, _posBswap, Consts.BOOSTER_SWAP2_TIME * 3f).setEase(LeanTweenType.easeInOutBack)
                                .setOnComplete(() => {
                                    pipeB.transform.position = _posBFinalSwap;
                                    pipeB.UpdateLayers(pipeB.Y);
                                    Singleton<GameManager>.Instance.Game.GetTutorPopup().HideCurrentPopup();
                                    CheckIfLoose();
                                });
    }

    /// <summary>
    /// Nudges nearby coloured pipes away from the match point by (3 - distance)/10 units after 0.2
    /// seconds and moves them back. A pipe 1 unit away moves 0.2 units; pipes 3 or more units away
    /// do not move.
    /// </summary>
    private void PlayBlowEffect(Vector3 pos) {
        for (int i = 0; i < WIDTH; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SSlot tempSlot = GetSlot(i, j);
                SPipe pipe = tempSlot.Pipe;

                if (pipe != null && pipe.PipeType == EPipeType.Colored) {
                    Vector3 diff = (pipe.transform.position - pos);
                    float diffMagnitude = diff.magnitude;
                    Vector3 direction = diff / diffMagnitude;
                    Vector3 offset = direction * Mathf.Max(0f, (3f - diffMagnitude) / 10f);
                    Vector3 startPos = pipe.transform.position;

                    LeanTween.move(pipe.gameObject, pipe.transform.position + offset, 0.1f).setDelay(0.2f).setOnComplete(() =>
                    {
                        LeanTween.move(pipe.gameObject, startPos, 0.1f);
                    });
                }
            }
        }
    }

    private List<PossibleAim> _possibleAims = new List<PossibleAim>();
    /// <summary>
    /// Lists every adjacent pair of plain Colored pipes as an aim worth 10, replacing universal
    /// colours with random ones. The sort in GetAndSortPossibleAims puts lower values first, and
    /// the value drops to 5 when the pair leaves exactly one coloured pipe in a row.
    /// </summary>
    private void GetPossibleAims()
    {
        _possibleAims.Clear();
        int wInt = 1;
        int wMax = WIDTH - 2;

        // SEARCH HORIGONTALLY
        List<int> freeSlots = new List<int>();

        for (int hInt = 0; hInt < HEIGHT; hInt++) {
            freeSlots.Add(0);
            for (int wIter = wInt; wIter <= wMax; wIter++)
            {
                SSlot tempSlot = GetSlot(wIter, hInt);
                SPipe pipe = tempSlot.Pipe;
                if (pipe != null)
                {
                    if (pipe.PipeType == EPipeType.Colored)
                    {
                        freeSlots[freeSlots.Count - 1]++;
                    }
                }
            }
        }

        for (int hInt = 0; hInt < HEIGHT - 1; hInt++) {
            for (int wIter = wInt; wIter <= wMax; wIter++)
            {
                SSlot tempSlot = GetSlot(wIter, hInt);
                SPipe pipe = tempSlot.Pipe;
                if (pipe != null)
                {
                    if (pipe.PipeType == EPipeType.Colored)
                    {
                        SSlot tempSlot2 = GetSlot(wIter, hInt + 1);
                        SPipe tempPipe = tempSlot2.Pipe;

                        if (tempPipe != null)
                            if (tempPipe.PipeType == EPipeType.Colored)
                            {
                                PossibleAim tempPossibleAim = new PossibleAim();
                                tempPossibleAim.Colors.x = pipe.AColor;
                                tempPossibleAim.Colors.y = tempPipe.AColor;
                                if (tempPossibleAim.Colors.x == Consts.UNIVERSAL_PIPE_COLOR)
                                {
                                    tempPossibleAim.Colors.x = GetRandomColor();
                                }
                                if (tempPossibleAim.Colors.y == Consts.UNIVERSAL_PIPE_COLOR)
                                {
                                    tempPossibleAim.Colors.y = GetRandomColor();
                                }
                                tempPossibleAim.Slots = new List<SSlot>();
                                tempPossibleAim.Slots.Add(tempSlot);
                                tempPossibleAim.Slots.Add(tempSlot2);
                                tempPossibleAim.Value = 10;

                                // A vertical pair takes one pipe from each row, so a row that held
                                // 2 coloured pipes keeps 1 and the aim drops to 5.
                                int free1 = freeSlots[hInt] - 1;
                                int free2 = freeSlots[hInt + 1] - 1;
                                if (free1 == 1 || free2 == 1) {
                                    tempPossibleAim.Value -= 5;
                                }

                                _possibleAims.Add(tempPossibleAim);
                            }
                    }
                }
            }
        }

        // SEARCH VERTICALLY

        for (int hInt = 0; hInt < HEIGHT; hInt++)
        {
            for (int wIter = wInt; wIter < wMax; wIter++)
            {
                SSlot tempSlot = GetSlot(wIter, hInt);
                SPipe pipe = tempSlot.Pipe;
                if (pipe != null)
                {
                    if (pipe.PipeType == EPipeType.Colored)
                    {
                        SSlot tempSlot2 = GetSlot(wIter + 1, hInt);
                        SPipe tempPipe = tempSlot2.Pipe;

                        if (tempPipe != null)
                            if (tempPipe.PipeType == EPipeType.Colored)
                            {
                                PossibleAim tempPossibleAim = new PossibleAim();
                                tempPossibleAim.Colors.x = pipe.AColor;
                                tempPossibleAim.Colors.y = tempPipe.AColor;
                                if (tempPossibleAim.Colors.x == Consts.UNIVERSAL_PIPE_COLOR)
                                {
                                    tempPossibleAim.Colors.x = GetRandomColor();
                                }
                                if (tempPossibleAim.Colors.y == Consts.UNIVERSAL_PIPE_COLOR)
                                {
                                    tempPossibleAim.Colors.y = GetRandomColor();
                                }
                                tempPossibleAim.Slots = new List<SSlot>();
                                tempPossibleAim.Slots.Add(tempSlot);
                                tempPossibleAim.Slots.Add(tempSlot2);
                                tempPossibleAim.Value = 10;

                                // A horizontal pair takes two from one row, so only a row of 3
                                // drops the value.
                                int free = freeSlots[hInt] - 2;
                                if (free == 1) {
                                    tempPossibleAim.Value -= 5;
                                }
                                _possibleAims.Add(tempPossibleAim);
                            }
                    }
                }
            }
        }
    }

    private List<BoardPos> _colorsAmount = new List<BoardPos>();
    /// <summary>
    /// Picks the candidates for the next queue pair. An active last-carrot help wins outright
    /// except at start. Outside the start, a roll above Luck builds one pair from colour counts.
    /// Otherwise the real adjacent pairs are shuffled and sorted by ascending Value, so equal
    /// values come out in random order.
    /// </summary>
    private void GetAndSortPossibleAims(bool isStart) {
        _possibleAims.Clear();

        if (!isStart && Consts.USE_LAST_CARROT_HELP && _lastCarrotHelpPossibleAim.Value >=  Consts.LAST_CARROT_HELP_MOVES) {
            _possibleAims.Add(_lastCarrotHelpPossibleAim);
            return;
        }

        if (!isStart && UnityEngine.Random.Range(0f, 100f) > Luck) {
            // Counts colours of Colored pipes below the top row. x holds the colour and y the
            // count, and colours with no pipe are dropped.
            _colorsAmount.Clear();
            for (int i = 0; i < Consts.CLASSIC_GAME_COLORS; i++) {
                _colorsAmount.Add(new BoardPos(i, 0));
            }

            int wInt = 1;
            
            int wMax = WIDTH - 2;
            for (int j = 0; j < HEIGHT - 1; j++) {
                for (int i = wInt; i <= wMax; i++)
                {
                    if (Slots[i, j].Pipe != null)
                    {
                        SPipe pipe = Slots[i, j].Pipe;
                        if (pipe.PipeType == EPipeType.Colored) {
                            if (pipe.AColor < Consts.CLASSIC_GAME_COLORS) {
                                BoardPos tempBP = _colorsAmount[pipe.AColor];
                                tempBP.y += 1;
                                _colorsAmount[pipe.AColor] = tempBP;
                            }
                        }
                    }
                }
            }

            for (int i = Consts.CLASSIC_GAME_COLORS - 1; i >= 0; i--) {
                if (_colorsAmount[i].y == 0) {
                    _colorsAmount.RemoveAt(i);
                }                    
            }

            PossibleAim p;
            p.Value = 0;

            BoardPos colorsPair = new BoardPos(0, 0);
            if (_colorsAmount.Count == 0) {
                colorsPair.x = UnityEngine.Random.Range(0, _colorsAmount.Count);
                colorsPair.y = UnityEngine.Random.Range(0, _colorsAmount.Count);
            } else if (_colorsAmount.Count == 1) {
                colorsPair.x = _colorsAmount[0].x;
                colorsPair.y = _colorsAmount[0].x;
            } else if (_colorsAmount.Count == 2 && _colorsAmount[0].y == 1 && _colorsAmount[1].y == 1) {
                colorsPair.x = _colorsAmount[0].x;
                colorsPair.y = _colorsAmount[1].x;
            } else {
                colorsPair = GetColorsFromPossible(_colorsAmount);
            }

            p.Colors = colorsPair;
            p.Slots = new List<SSlot>();

            _possibleAims.Add(p);

            _colorsAmount.Clear();

            return;
        }

        GetPossibleAims();

        ShuffleList(_possibleAims);

        //sort
        for (int i = 0; i < _possibleAims.Count - 1; i++) {
            for (int j = i + 1; j < _possibleAims.Count; j++) {
                int val1 = _possibleAims[i].Value;
                int val2 = _possibleAims[j].Value;
                if (val2 < val1) {
                    PossibleAim tempVal = _possibleAims[j];
                    _possibleAims[j] = _possibleAims[i];
                    _possibleAims[i] = tempVal;
                }
            }
        }        

        _colorsAmount.Clear();
    }

    /// <summary>
    /// Draws two colours from the counts. Distinct indices are accepted at once, and a single
    /// colour is accepted only when it has at least two pipes. The draws repeat while the pair
    /// equals the last queue pair in either order, up to TRYES_TO_AVOID_SAME_COMBINATION draws.
    /// With counts {colour 0: 1, colour 2: 3}, (2,2) is kept and (0,0) is drawn again.
    /// </summary>
    private BoardPos GetColorsFromPossible(List<BoardPos> colorsAmount)
    {
        BoardPos lastQueueBoardPos = AQueuePanel.LastAdded;

        BoardPos colorsPair = new BoardPos(0, 0);
        int trys = 0;
        int ind1 = -1;
        int ind2 = -1;

        do {
            BoardPos item3;
            do {
                ind1 = UnityEngine.Random.Range(0, colorsAmount.Count);
                ind2 = UnityEngine.Random.Range(0, colorsAmount.Count);
                
                BoardPos item = colorsAmount[ind1];
                colorsPair.x = item.x;
                BoardPos item2 = colorsAmount[ind2];
                colorsPair.y = item2.x;

                trys++;

                if (ind1 != ind2) {
                    break;
                }

                item3 = colorsAmount[ind1];
            } while (item3.y < 2);
            
        } while (trys < Consts.TRYES_TO_AVOID_SAME_COMBINATION && (
                 (lastQueueBoardPos.x == colorsPair.x && lastQueueBoardPos.y == colorsPair.y)
                 || (lastQueueBoardPos.x == colorsPair.y && lastQueueBoardPos.y == colorsPair.x)));

        return colorsPair;
    }

    /// <summary>
    /// Returns the next queue pair. A levelled game with active carrot help gets the forced
    /// colours; otherwise the best aim is used, or two random colours if there is none, in random
    /// order half of the time. Universal colours never reach the queue.
    /// </summary>
    public BoardPos GenerateNextMove(bool isStart)
    {
        BoardPos pair;

        if (GameType == EGameType.Leveled && _lastCarrotHelpPossibleAim.Value >= Consts.LAST_CARROT_HELP_MOVES) {
            pair = _lastCarrotHelpPossibleAim.Colors;
            return pair;
        }

        GetAndSortPossibleAims(isStart);
        if (_possibleAims.Count == 0)
        {
            pair.x = Singleton<GameManager>.Instance.Game.GetRandomColor();
            pair.y = Singleton<GameManager>.Instance.Game.GetRandomColor();
        }
        else
        {
            pair = _possibleAims[0].Colors;

            if (UnityEngine.Random.Range(0, 100) < 50) {
                int val = pair.x;
                pair.x = pair.y;
                pair.y = val;
            }
        }

        _possibleAims.Clear();

        if (pair.x == Consts.UNIVERSAL_PIPE_COLOR)
        {
            pair.x = GetRandomColor();
        }
        if (pair.y == Consts.UNIVERSAL_PIPE_COLOR)
        {
            pair.y = GetRandomColor();
        }

        return pair;
    }

    /// <summary>
    /// Keys are not pooled, so the old object is destroyed and a new Key placed in column 0 of the
    /// target row. Whatever occupies that slot is taken out as a Pipe_Bunnyhole, so it must be one
    /// or the cast throws.
    /// </summary>
    public void TeleportateBunny(Pipe_Key bunny, int row)
    {
        Destroy(bunny.gameObject, 0.1f);

        bunny = (Pipe_Key)CreatePipe(EPipeType.Key, -1, -1);
        bunny.InitPipeWithoutAnimation();        

        bunny.UpdateLayers(row);

        SSlot entrSlot = GetSlot(0, row);

        if (entrSlot.Pipe != null)
        {
            Pipe_Bunnyhole bunnyHole = (Pipe_Bunnyhole)entrSlot.TakePipe();
            bunnyHole.PlayUseAnimationOut();
        }

        entrSlot.SetPipe(bunny, true);
        bunny.PlayAppearAnimation();
    }

    /// <summary>
    /// Runs in the Loose state so input stops. With no adjacent coloured pair, or no pipes matching
    /// both queue colours, the game is lost, unless moves remain and a destroy booster is owned, in
    /// which case play resumes. Otherwise two matching pipes move into the first aim's slots, the
    /// other coloured pipes are scattered over the remaining slots, and play resumes after the
    /// popup leaves.
    /// </summary>
    private IEnumerator ReshaffleField()
    {
        _rabbitRunTime = -1;
        SetGameState(EGameState.Loose);

        GetPossibleAims();

        if (_possibleAims.Count == 0)
        {
            _isLooseByNoPossibleMoves = true;
            _isLooseByNoMoves = false;

            if (GameType == EGameType.Leveled && MovesLeft <= 0 && AdditionalMovesLeft <= 0) {
                _isLooseByNoMoves = true;
            }

            if (_isLooseByNoMoves) {
                if (GameType == EGameType.Endless) {
                    OnLoose();
                } else {
                    OnLeveledGameLoose();
                }
            } else {
                if (Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroyRandomX)] > 0 || Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroySelected)] > 0) {                    
                    UnsetPause();
                }
                else {
                    if (GameType == EGameType.Endless)
                    {
                        OnLoose();
                    }
                    else
                    {
                        OnLeveledGameLoose();
                    }
                }
            }
        }
        else
        {
            _reshafflesCount++;

            ShuffleList(_possibleAims);

            List<SSlot> possibleSlots = GetSlotsWithColoredPipes(); // slots, that have pipes, that can be moved

            int queueColorA = AQueuePanel.Pipes[0].AColor;
            int queueColorB = AQueuePanel.Pipes[1].AColor;

            List<int> neededColors = new List<int>();
            List<SPipe> neededPipes = new List<SPipe>(); // pipes, that have same color with queue that we look for

            neededColors.Add(queueColorA);
            neededColors.Add(queueColorB);

            List<int> indexes = new List<int>();
            // Scans from the end and takes one pipe for each queue colour, so colours (1,4) need a
            // pipe of colour 1 and a different pipe of colour 4.
            for (int i = possibleSlots.Count - 1; i >= 0; i--)
            { // search in all possible slots
                for (int j = neededColors.Count - 1; j >= 0; j--)
                { // if color equals needed color && needed color is not removed
                    if (IsSameColors(possibleSlots[i].Pipe.AColor, neededColors[j]))
                    {
                        neededColors.RemoveAt(j);
                        neededPipes.Add(possibleSlots[i].Pipe);
                        indexes.Add(i);
                        break;
                    }
                }

                if (neededColors.Count == 0)
                { // no more needed colors needed
                    break;
                }
            }

            if (neededColors.Count > 0)
            { // can`t switch two slots
                _isLooseByNoPossibleMoves = true;
                _isLooseByNoMoves = false;

                if (GameType == EGameType.Leveled && MovesLeft <= 0 && AdditionalMovesLeft <= 0) {
                    _isLooseByNoMoves = true;
                }

                if (_isLooseByNoMoves) {
                    if (GameType == EGameType.Endless) {
                        OnLoose();
                    } else {
                        OnLeveledGameLoose();
                    }
                } else {
                    if (Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroyRandomX)] > 0 || Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroySelected)] > 0) {
                        UnsetPause();
                    }
                    else {
                        if (GameType == EGameType.Endless)
                        {
                            OnLoose();
                        }
                        else
                        {
                            OnLeveledGameLoose();
                        }
                    }
                }
            }
            else
            {
                GameObject popup = Instantiate(OutOfPossibleMovesPrefab, Vector3.zero, Quaternion.identity);
                popup.transform.SetParent(ACanvas.transform, false);
                popup.transform.SetAsLastSibling();
                popup.transform.localPosition = new Vector3(-700, 166, 0);

                LeanTween.delayedCall(0.01f, () => {
                    MusicManager.playSound("NoMoreMoves_Cloud");
                });

                LeanTween.moveLocalX(popup, 0f, 0.3f).setEase(LeanTweenType.easeOutBack);
                yield return new WaitForSeconds(0.3f);

                // The chosen pipes leave their slots first, so TakePipe returns null for them
                // below. The free pipes then number exactly the slots left once the two aim slots
                // are removed.
                for (int i = 0; i < indexes.Count; i++)
                {
                    possibleSlots[indexes[i]].TakePipe();
                }

                List<SPipe> freePipes = new List<SPipe>();

                ShuffleList(possibleSlots);

                //take all pipes without needed to match
                for (int i = 0; i < possibleSlots.Count; i++)
                {
                    SPipe pipe = possibleSlots[i].TakePipe();

                    if (pipe)
                    {
                        freePipes.Add(pipe);
                    }
                }

                //set needed pipes
                for (int i = 0;  i < neededPipes.Count; i++)
                {
                    SPipe pipe = neededPipes[i];

                    for (int j = 0; j < possibleSlots.Count; j++) {
                        if (possibleSlots[j].X == _possibleAims[0].Slots[i].X) {
                            if (possibleSlots[j].Y == _possibleAims[0].Slots[i].Y) {
                                possibleSlots.RemoveAt(j);
                                break;
                            }
                        }
                    }

                    _possibleAims[0].Slots[i].SetPipeWithReshaffling(pipe);
                }

                //set free pipes
                for (int i = 0; i < freePipes.Count; i++)
                {
                    possibleSlots[i].SetPipeWithReshaffling(freePipes[i]);
                }

                yield return new WaitForSeconds(1.5f);

                LeanTween.moveLocalX(popup, 700f, 0.3f).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
                    Destroy(popup);
                    UnsetPause();
                });
            }
        }

        _possibleAims.Clear();

        yield return null;
    }

    /// <summary>
    /// Only plain Colored pipes are returned, so reshuffling never moves ChangeColor or BombCounter
    /// pipes.
    /// </summary>
    private List<SSlot> GetSlotsWithColoredPipes() 
    {
        List<SSlot> res = new List<SSlot>();

        int wInt = 1;
        int wMax  = WIDTH - 2;

        for (int j = 0; j < HEIGHT; j++)
        {
            for (int i = wInt; i <= wMax; i++)
            {
                SSlot tempSlot = GetSlot(i, j);
                SPipe pipe = tempSlot.Pipe;
                if (pipe != null) 
                {
                    if (pipe.PipeType == EPipeType.Colored)
                    {
                        res.Add(tempSlot);
                    }
                }
            }
        }

        return res;
    }

    private void HideAllPipes()
    {
        for (int i = 0; i < WIDTH; i++)
        {
            for (int j = 0; j < HEIGHT; j++)
            {
                SSlot tempSlot = Slots[i, j];
                SPipe pipe = tempSlot.TakePipe();
                if (pipe != null)
                {
                    pipe.PlayHideAnimation();
                }
            }
        }
    }

    private bool _isLooseByNoPossibleMoves = false;
    private bool _isLooseByNoMoves = false;
    private bool _universalPipeNeeded = false;

    /// <summary>
    /// Deselects the dragged pipe if it still has one. The highlight is cleared only on request.
    /// </summary>
    public void ClearDragSlot(bool clearHighlightedSlot) {
        if (DragSlot != null && DragSlot.Pipe != null) {
            DragSlot.Pipe.UnselectPipe();
        }

        DragSlot = null;

        if (clearHighlightedSlot) {
            UnhighlightHighlighted();
        }
    }

    public void UnhighlightHighlighted() {
        if (_highlightedSlot != null) {
            if (_highlightedSlot.Pipe != null) {
                _highlightedSlot.Pipe.UnselectPipe();
            }

            _highlightedSlot = null;
        }
    }

    /// <summary>
    /// Adds a new Key and its KeyHole in endless mode and resets the straight-carrot counter. With
    /// a BunnyHole row, the Key enters at column 0 of that row: one BunnyHole sits at (6, hole row)
    /// with parameter carrot row + 1, and another at (0, carrot row). For carrot row 2 and hole row
    /// 5 that is holes at (6,5) and (0,2), the carrot at (6,2) and the Key at (0,5).
    /// </summary>
    public void AddNewRabbitAndCarrot(int newCarrotRow, int newBunnyHoleRow) {
        Singleton<GameManager>.Instance.Player.EndlessStraightCarrotsCounter = 0;

        int rabbitSlotRow = newCarrotRow;
        if (newBunnyHoleRow >= 0) {
            rabbitSlotRow = newBunnyHoleRow;

            Pipe_Bunnyhole pipeBunnyOut = Singleton<GameManager>.Instance.Game.GetPipeFromPool(EPipeType.BunnyHole).GetComponent<Pipe_Bunnyhole>();
            pipeBunnyOut.InitPipe(Consts.NO_VALUE_NEEDED, newCarrotRow + 1);            
            GetSlot(6, newBunnyHoleRow).SetPipe(pipeBunnyOut, true);
            pipeBunnyOut.transform.localScale = Vector3.one;
            pipeBunnyOut.PlayAddAnimation();

            Pipe_Bunnyhole pipeBunnyIn = Singleton<GameManager>.Instance.Game.GetPipeFromPool(EPipeType.BunnyHole).GetComponent<Pipe_Bunnyhole>();
            pipeBunnyIn.InitPipe(Consts.NO_VALUE_NEEDED, 0);
            GetSlot(0, newCarrotRow).SetPipe(pipeBunnyIn, true);
            pipeBunnyIn.transform.localScale = Vector3.one;
            pipeBunnyIn.PlayAddAnimation();
        }

        SPipe pipeCarrot = Singleton<GameManager>.Instance.Game.GetPipeFromPool(EPipeType.KeyHole).GetComponent<SPipe>();
        pipeCarrot.InitPipe(Consts.NO_VALUE_NEEDED, Consts.NO_VALUE_NEEDED);
        GetSlot(6, newCarrotRow).SetPipe(pipeCarrot, true);
        pipeCarrot.transform.localScale = Vector3.zero;
        pipeCarrot.PlayAddAnimation();

        Pipe_Key rabbit = Singleton<GameManager>.Instance.Game.GetPipeFromPool(EPipeType.Key).GetComponent<Pipe_Key>();
        rabbit.InitPipe(Consts.NO_VALUE_NEEDED, Consts.NO_VALUE_NEEDED);
        GetSlot(0, rabbitSlotRow).SetPipe(rabbit, true);
        rabbit.transform.localScale = Vector3.one;

        rabbit.RunInToScreen();
    }

    /// <summary>
    /// Places up to EndlessCloudsQueue balloons in random empty playable slots of the bottom row
    /// and removes only the number placed from the queue. Returns whether any were placed.
    /// </summary>
    public bool AddNewClouds()
    {
        MELDENEX.UserData player = Singleton<GameManager>.Instance.Player;
        int cloudsCount = player.EndlessCloudsQueue;

        if (cloudsCount == 0) {
            return false;
        }

        List<SSlot> freeSlots = new List<SSlot>();
        for (int i = 1; i < WIDTH - 1; i++) {
            SSlot tempSlot = Slots[i, 0];
            if (tempSlot.Pipe == null) {
                freeSlots.Add(tempSlot);
            }
        }

        ShuffleList(freeSlots);

        int len = Mathf.Min(cloudsCount, freeSlots.Count);

        for (int i = 0; i < len; i++) {
            Pipe_Balloon pipe = Singleton<GameManager>.Instance.Game.GetPipeFromPool(EPipeType.Balloon).GetComponent<Pipe_Balloon>();
            pipe.InitPipe(Consts.NO_VALUE_NEEDED, Consts.NO_VALUE_NEEDED);            
            SSlot freeSlot = freeSlots[i];
            freeSlot.SetPipe(pipe, false);
            pipe.transform.localScale = Vector3.one;
            pipe.AddCloudfromBottomAnimation();
        }

        player.EndlessCloudsQueue -= len;

        return len > 0;
    }

    /// <summary>
    /// Returns the pipes in the four playable neighbours. Edge-column pieces are never counted.
    /// </summary>
    private List<SPipe> GetNeighboursPipes(int xx, int yy) {
        List<SPipe> res = new List<SPipe>();

        List<BoardPos> neighbours = new List<BoardPos>(){
                                new BoardPos(1, 0),
                                new BoardPos(-1, 0),
                                new BoardPos(0, 1),
                                new BoardPos(0, -1)
        };

        for (int i = 0; i < neighbours.Count; i++) {
            BoardPos npos = new BoardPos(xx + neighbours[i].x, yy + neighbours[i].y);

            if (IsSlotInBoard(npos)) {
                SSlot slot = GetSlot(npos);
                if (slot != null && slot.Pipe != null) {
                    res.Add(slot.Pipe);
                }
            }
        }

        return res;
    }

    public void OnBoosterUseNeeded(BoosterButton boosterButton) {
        if (boosterButton.BoosterType == EBoosterType.DestroyRandomX) {
            StartCoroutine("BoosterUsedDestroyRandomX");
        }
    }

    public void ResetBoosters() {
        SelectedBooster = null;

        EventData eventData = new EventData(EventNames.OnResetBoostersNeededEvent);
        Singleton<GameManager>.Instance.EventManager.CallOnResetBoostersNeededEvent(eventData);
    }

    /// <summary>
    /// Lists the plain Colored pipes as (x, y, coloured neighbour count), optionally without
    /// universal ones, in shuffled order.
    /// </summary>
    private List<Vector3> GetPipesDataForBoosters(bool removeUniversal = false) {
        List<Vector3> res = new List<Vector3>();
        int wInt = 1;
        int wMax = WIDTH - 2;

        for (int i = wInt; i <= wMax; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SSlot tempSlot = GetSlot(i, j);
                SPipe pipe = tempSlot.Pipe;

                if (pipe != null && pipe.PipeType == EPipeType.Colored) {
                    if (!removeUniversal || pipe.AColor != Consts.UNIVERSAL_PIPE_COLOR) {
                        Vector3 val = new Vector3(pipe.X, pipe.Y, 0);
                        List<SPipe> neighbours = GetNeighboursPipes(pipe.X, pipe.Y);

                        int coloredCount = 0;
                        for (int k = 0; k < neighbours.Count; k++) {
                            if (neighbours[k].PipeType == EPipeType.Colored) {
                                coloredCount++;
                            }
                        }

                        val.z = coloredCount;

                        res.Add(val);
                    }
                }
            }
        }

        ShuffleList(res);
        
        return res;
    }

    /// <summary>
    /// A later entry swaps forward only when its count is 0 and the earlier count is higher.
    /// [2,0,1,0] becomes [0,0,1,2]; entries with neighbours keep no set order.
    /// </summary>
    private List<Vector3> GetPipesDataForBoostersSorted() {
        List<Vector3> res = GetPipesDataForBoosters();
        for (int i = 0; i < res.Count - 1; i++) {
            for (int j = i + 1; j < res.Count; j++) {
                float firstCappacity = res[i].z;
                float secondCappacity = res[j].z;

                if (secondCappacity != 0) {
                    continue;
                }

                if (secondCappacity < firstCappacity) {
                    Vector3 val = res[j];
                    res[j] = res[i];
                    res[i] = val;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Spends one DestroyRandomX booster, clamped at 0, and removes up to
    /// BOOSTER_DESTROYRANDOMX_POWER pipes, isolated ones first. Each pop plays 0.2 seconds before
    /// its booster animation ends. The board then settles through CheckBoard without advancing the
    /// queue; no turn or move is counted.
    /// </summary>
    public IEnumerator BoosterUsedDestroyRandomX() {
        Singleton<GameManager>.Instance.Analytics.AnalyticsPowerupUsed((int)(EBoosterType.DestroyRandomX), Singleton<GameManager>.Instance.Player.CurrentLevel + 1, MovesLeft);

        int amountNew = Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroyRandomX)];
        amountNew--;
        if (amountNew < 0) {
            amountNew = 0;
        }
        Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroyRandomX)] = amountNew;

        SetGameState(EGameState.Pause);
        DragSlot = null;
        List<Vector3> pipesData = GetPipesDataForBoostersSorted();

        float maxTime = 0f;
        for (int i = 0; i < Mathf.Min(Consts.BOOSTER_DESTROYRANDOMX_POWER, pipesData.Count); i++) { // Traverse List
            SPipe pipe = GetSlot((int)pipesData[i].x, (int)pipesData[i].y).TakePipe();

            float ptime = BoosterAnimations.PlayDestroyRandomXOnSlot(pipe.transform.position); 
            pipe.Invoke("PlayMatchAnimation", ptime - .2f);

            maxTime = Mathf.Max(ptime, maxTime);
        }

        pipesData.Clear();

        yield return new WaitForSeconds(maxTime);
        _showNextQueue = false;

        yield return StartCoroutine("CheckBoard");
    }

    /// <summary>
    /// Acts only while DestroySelected is chosen. It spends one booster, and the chosen slot must
    /// hold a pipe. It destroys that pipe plus up to BOOSTER_DESTROYSELECTED_POWER pipes from the
    /// shuffled list, which is built after the chosen pipe has left. Settling runs by name so
    /// RestartGame can stop it.
    /// </summary>
    public bool TryUseDestroySelectedBooster(SSlot slot)
    {
        if (SelectedBooster && SelectedBooster.BoosterType == EBoosterType.DestroySelected)
        {            
            Singleton<GameManager>.Instance.Analytics.AnalyticsPowerupUsed((int)(EBoosterType.DestroySelected), Singleton<GameManager>.Instance.Player.CurrentLevel + 1, MovesLeft);

            BoosterAnimations.PlayHammerAnimationOnSlot(slot.transform.position);

            SelectedBooster.OnBoosterUsed();

            int amountNew = Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroySelected)];
            amountNew--;
            if (amountNew < 0) {
                amountNew = 0;
            }
            Singleton<GameManager>.Instance.Player.BoostersAmount[(int)(EBoosterType.DestroySelected)] = amountNew;

            EventData eventData = new EventData(EventNames.OnBoosterAmountChangedEvent);
            eventData.Data["booster_type"] = EBoosterType.DestroySelected;
            Singleton<GameManager>.Instance.EventManager.CallOnBoosterAmountChangedEvent(eventData);

            if (slot.X == TutorPopup.NEEDED_A.x && slot.Y == TutorPopup.NEEDED_A.y) {
                _tutorPopup.HideCurrentPopup();
            }
            slot.TakePipe().PlayMatchAnimation();

            List<Vector3> pipesData = GetPipesDataForBoosters();

            for (int i = 0; i < Mathf.Min(Consts.BOOSTER_DESTROYSELECTED_POWER, pipesData.Count); i++)
            { // Traverse List
                SPipe pipe = GetSlot((int)pipesData[i].x, (int)pipesData[i].y).TakePipe();
                
                pipe.PlayMatchAnimation();
            }

            StartCoroutine("BoosterDestroySelected");
            return true;
        }

        return false;
    }

    public IEnumerator BoosterDestroySelected()
    {
        yield return new WaitForSeconds(0.7f);
        _showNextQueue = false;

        yield return StartCoroutine("CheckBoard");
    }

    /// <summary>
    /// True when every booster except Swap2 is at zero.
    /// </summary>
    public bool IsNoMoreBoostersExceptSwap() {
        for (int i = 0; i < Singleton<GameManager>.Instance.Player.BoostersAmount.Count; i++) {
            if (i != (int)EBoosterType.Swap2) {
                if (Singleton<GameManager>.Instance.Player.BoostersAmount[i] > 0) {
                    return false;
                }
            }
        }

        return true;
    }

    private void HandleRemoteUpdate() {
        ApplyRemoteSettings();
    }

    /// <summary>
    /// RemoteSettings.GetInt returns the given default when a key is absent, so missing keys keep
    /// the current Consts values.
    /// </summary>
    private void ApplyRemoteSettings() {
        Consts.ENDLESS_STRAIGHT_CARROTS_NEEDED = RemoteSettings.GetInt("ENDLESS_STRAIGHT_CARROTS_NEEDED", Consts.ENDLESS_STRAIGHT_CARROTS_NEEDED);
        Consts.ENDLESS_MOVES_TO_STRAIGHT_CARROT = RemoteSettings.GetInt("ENDLESS_MOVES_TO_STRAIGHT_CARROT", Consts.ENDLESS_MOVES_TO_STRAIGHT_CARROT);
        Consts.ENDLESS_STONES_RATIO = RemoteSettings.GetInt("ENDLESS_STONES_RATIO", Consts.ENDLESS_STONES_RATIO);
        Consts.ENDLESS_HAMPS_RATIO = RemoteSettings.GetInt("ENDLESS_HAMPS_RATIO", Consts.ENDLESS_HAMPS_RATIO);
        Consts.ENDLESS_CLOUDS_RATIO = RemoteSettings.GetInt("ENDLESS_CLOUDS_RATIO", Consts.ENDLESS_CLOUDS_RATIO);
        Consts.ENDLESS_STONES_START = RemoteSettings.GetInt("ENDLESS_STONES_START", Consts.ENDLESS_STONES_START);
        Consts.ENDLESS_HAMPS_START = RemoteSettings.GetInt("ENDLESS_HAMPS_START", Consts.ENDLESS_HAMPS_START);
        Consts.ENDLESS_CLOUDS_START = RemoteSettings.GetInt("ENDLESS_CLOUDS_START", Consts.ENDLESS_CLOUDS_START);
        Consts.ENDLESS_MAX_CARROTS_COUNT = RemoteSettings.GetInt("ENDLESS_MAX_CARROTS_COUNT", Consts.ENDLESS_MAX_CARROTS_COUNT);
    }

    public void SetTutorPopup(TutorPopup tutorPopup) {
        _tutorPopup = tutorPopup;
    }

    public TutorPopup GetTutorPopup() {
        return _tutorPopup;
    }

    /// <summary>
    /// The literals 8 and 6 are HEIGHT and WIDTH-1; counts KeyHoles in the right column.
    /// </summary>
    private int GetAmountOfCarrotsAtStart() {
        int res = 0;

        for (int y = 0; y < 8; y++) {
            SPipe p = Slots[6, y].Pipe;
            if (p != null && p.PipeType == EPipeType.KeyHole) {
                res++;
            }
        }

        return res;
    }

    public int GetAmountOfRabbits() {
        int res = 0;

        for (int y = 0; y < 8; y++) {
            SPipe p = Slots[0, y].Pipe;
            if (p != null && p.PipeType == EPipeType.Key) {
                res++;
            }
        }

        return res;
    }

    /// <summary>
    /// Returns the lowest row with a BunnyHole in the right column, or -1.
    /// </summary>
    private int GetYPosOfKeyhole() {
        for (int y = 0; y < 8; y++) {
            SPipe p = Slots[6, y].Pipe;
            if (p != null && p.PipeType == EPipeType.BunnyHole) {
                return y;
            }
        }

        return -1;
    }

    /// <summary>
    /// Continues chained tutorials. No-moves starts the reshuffle. The booster tutorials grant
    /// three free boosters and queue the next popups after 0.5 seconds. NEEDED_A becomes (999,999),
    /// which keeps the tutorial filter on (x is not negative) while no board position can equal it.
    /// </summary>
    public void OnTutorPopupClosed(string tutorId, bool isLast) {
        if (tutorId == "NO_MOVES_TUTOR") {
            StartCoroutine(ReshaffleField());
        } else if (tutorId == "HAMMER_TUTOR_A") {
            TutorPopup.NEEDED_A = new BoardPos(999, 999);
            AddFreeBoosters(EBoosterType.DestroySelected, 3);
            LeanTween.delayedCall(_tutorPopup.gameObject, 0.5f, () => {
                UnsetPause();
                _tutorPopup.ShowTutorPopup("HAMMER_TUTOR_B");
                _tutorPopup.ShowTutorPopup("HAMMER_TUTOR_C");
                _tutorPopup.ShowTutorPopup("HAMMER_TUTOR_D");
            });
        } else if (tutorId == "SWAP_TUTOR_A") {
            TutorPopup.NEEDED_A = new BoardPos(999, 999);
            AddFreeBoosters(EBoosterType.Swap2, 3);
            LeanTween.delayedCall(_tutorPopup.gameObject, 0.5f, () => {
                UnsetPause();
                _tutorPopup.ShowTutorPopup("SWAP_TUTOR_B");
                _tutorPopup.ShowTutorPopup("SWAP_TUTOR_C");
                _tutorPopup.ShowTutorPopup("SWAP_TUTOR_D");
                _tutorPopup.ShowTutorPopup("SWAP_TUTOR_E");
            });
        } else if (tutorId == "SWAP_TUTOR_E") {
            TutorPopup.NEEDED_A = new BoardPos(999, 999);
            LeanTween.delayedCall(_tutorPopup.gameObject, 0.5f, () => {
                LeanTween.delayedCall(0.25f, () => {_tutorPopup.ShowTutorPopup("SWAP_TUTOR_F"); });
            });
        } else if (tutorId == "FIREWORKS_TUTOR_A") {
            TutorPopup.NEEDED_A = new BoardPos(999, 999);
            AddFreeBoosters(EBoosterType.DestroyRandomX, 3);
            LeanTween.delayedCall(_tutorPopup.gameObject, 0.5f, () => {
                UnsetPause();
                _tutorPopup.ShowTutorPopup("FIREWORKS_TUTOR_B");
                _tutorPopup.ShowTutorPopup("FIREWORKS_TUTOR_C");
            });
        }
    }

    /// <summary>
    /// Pauses play and adds free boosters; the "free" flag tells listeners they were granted.
    /// </summary>
    private void AddFreeBoosters(EBoosterType boosterType, int amount) {
        SetGameState(EGameState.Pause);

        List<int> boostersAmount = Singleton<GameManager>.Instance.Settings.User.BoostersAmount;

        boostersAmount[(int)boosterType] += amount;

        EventData eventData = new EventData(EventNames.OnBoosterAmountChangedEvent);
        eventData.Data["booster_type"] = boosterType;
        eventData.Data["free"] = true;
        Singleton<GameManager>.Instance.EventManager.CallOnBoosterAmountChangedEvent(eventData);
    }

    /// <summary>
    /// For each row with a Key in column 0, shows steps on the empty slots from column 1 up to the
    /// first pipe. Each step that ShowStep reports as new waits 0.3 seconds longer, or none when
    /// forced, and every later slot to column 5 hides its step. Empty columns 1-2 before a pipe in
    /// 3 show steps at 1 and 2 and hide 3 to 5.
    /// </summary>
    public void UpdateSteps(bool forceAddStart = false) {
        for (int y = 0; y < 8; y++) {

            int xStart = 1;

            SSlot tempSlot = Slots[0, y];
            if (tempSlot.Pipe && tempSlot.Pipe.PipeType == EPipeType.Key) {
                int gap = 0;
                for (int x = xStart; x < 6; x++) {
                    SSlot nextSlot = Slots[x, y];
                    if (nextSlot.Pipe) {
                        break;
                    }
                    xStart = x + 1;

                    float delay = 0.3f * gap;

                    if (forceAddStart) {
                        delay = 0f;
                    }

                    if (nextSlot.ShowStep(delay)) {
                        gap++;
                    }
                }
            }

            for (int i = xStart; i < 6; i++) { 
                Slots[i, y].HideStep(0f);
            }
        }
    }

    /// <summary>
    /// Hides the row's steps 0.4 seconds apart from left to right and returns them, so a skipped
    /// run can hide them at once.
    /// </summary>
    private List<SStep> RemoveStepsFromRow(int row) {
        List<SStep> res = new List<SStep>();
        for (int i = 1; i < WIDTH - 1; i++) {
            if (Slots[i, row].Step) {
                res.Add(Slots[i, row].Step);
                Slots[i, row].HideStep((i - 1) * 0.4f);
            }
        }

        return res;
    }

    private void RemoveStepsForce(List<SStep> steps) {
        for (int i = 0; i < steps.Count; i++) {
            if (steps[i].AGameObject.activeSelf) {
                steps[i].HideForce();
            }
        }
    }

    /// <summary>
    /// Adds one move and shows the effect at the row's height, horizontally centred.
    /// </summary>
    private void GiveRewardForFreeRawsWithoutRabbits(int raw) {
        MovesLeft++;

        Vector3 pos = Slots[0, raw].transform.position;
        pos.x = 0f;
        pos.z = PipeZ;
        pos = ConvertPositionFromLocalToScreenSpace(pos);

        EventData eventData = new EventData(EventNames.OnShowAddMovesEffect);
        eventData.Data["x"] = pos.x;
        eventData.Data["y"] = pos.y;
        eventData.Data["amount"] = (int)1;
        Singleton<GameManager>.Instance.EventManager.CallOnShowAddMovesEffect(eventData);
    }

    private void GiveRewardFor2Rabbits(List<SSlot> slots) {
        MovesLeft += 2;

        Vector3 pos = Vector3.zero;
        for (int i = 0; i < slots.Count; i++) {
            pos += slots[i].transform.position;
        }

        // Only y is averaged, assuming the two slots passed; x is centred.
        pos.y /= 2f;
        pos.x = 0f;
        pos.z = PipeZ;
        pos = ConvertPositionFromLocalToScreenSpace(pos);

        EventData eventData = new EventData(EventNames.OnShowAddMovesEffect);
        eventData.Data["x"] = pos.x;
        eventData.Data["y"] = pos.y;
        eventData.Data["amount"] = (int)2;
        Singleton<GameManager>.Instance.EventManager.CallOnShowAddMovesEffect(eventData);
    }

    /// <summary>
    /// x counts consecutive calls of TryToGiveRewardForSpeedGame and returns to 0 after a reward.
    /// PlayGame and PlayLeveledGame reset it.
    /// </summary>
    private Vector2 _speedBonusState = Vector2.zero;
    /// <summary>
    /// The second call in a row shows the 2x effect. The third turns a coloured pipe with one
    /// coloured neighbour, when there is one, into a universal pipe and sets the marker for the
    /// universal tutorial. An empty board also restarts the streak.
    /// </summary>
    private bool TryToGiveRewardForSpeedGame(Vector3 pos) {
        _speedBonusState.x++;
        _speedBonusState.y = 0f;

        if (_speedBonusState.x >= 3) {
            List<Vector3> pipeData = GetPipesDataForUniversalPipeSorted();

            if (pipeData.Count > 0) {
                MusicManager.playSound("Jump");
                int pipeDataX = (int)pipeData[0].x;
                int pipeDataY = (int)pipeData[0].y;
                _universalPipeWasAddedAt.x = pipeDataX;
                _universalPipeWasAddedAt.y = pipeDataY;
                SSlot tempSlot = GetSlot(pipeDataX, pipeDataY);
                
                ((Pipe_Colored)(tempSlot.Pipe)).MutateToUniversal();

                Pipe_Colored newPipe = (Pipe_Colored)CreatePipe(EPipeType.Colored, 0, Consts.UNIVERSAL_PIPE_COLOR);
                tempSlot.SetPipe(newPipe, true);
                newPipe.PlayAddAnimationDelayed(0.5f);

                Vector3 pos1 = ConvertPositionFromLocalToScreenSpace(pos);
                Vector3 pos2 = ConvertPositionFromLocalToScreenSpace(tempSlot.transform.position);

                EventData eventData = new EventData(EventNames.OnShowAddUniversalPipeEffect);
                eventData.Data["2x"] = (int)_speedBonusState.x;
                eventData.Data["x1"] = pos1.x;
                eventData.Data["y1"] = pos1.y;
                eventData.Data["x2"] = pos2.x;
                eventData.Data["y2"] = pos2.y;

                Singleton<GameManager>.Instance.EventManager.CallOnShowAddUniversalPipeEffect(eventData);

                _speedBonusState.x = 0f;

                return true;
            } else {
                _speedBonusState.x = 0f;
            }
        } else if (_speedBonusState.x > 1) {
            Vector3 pos1 = ConvertPositionFromLocalToScreenSpace(pos);

            EventData eventData = new EventData(EventNames.OnShowAddUniversalPipeEffect);
            eventData.Data["2x"] = (int)_speedBonusState.x;
            eventData.Data["x1"] = pos1.x;
            eventData.Data["y1"] = pos1.y;

            Singleton<GameManager>.Instance.EventManager.CallOnShowAddUniversalPipeEffect(eventData);
        }

        return false;
    }

    /// <summary>
    /// Works like the zero-neighbour sort, but only entries with exactly one neighbour move ahead
    /// of earlier entries with more. [2,1,0,1] becomes [1,1,0,2].
    /// </summary>
    private List<Vector3> GetPipesDataForUniversalPipeSorted() {
        List<Vector3> res = GetPipesDataForBoosters(true);

        for (int i = 0; i < res.Count - 1; i++) {
            for (int j = i + 1; j < res.Count; j++) {
                float firstCappacity = res[i].z;
                float secondCappacity = res[j].z;

                if (secondCappacity != 1) {
                    continue;
                }

                if (secondCappacity < firstCappacity) {
                    Vector3 val = res[j];
                    res[j] = res[i];
                    res[i] = val;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Returns the first plain Colored pipe, scanning column by column from the bottom, that has no
    /// coloured playable neighbour, or null.
    /// </summary>
    private SSlot GetAloneColoredPipeSlot() {
        for (int i = 1; i < WIDTH - 1; i++) {
            for (int j = 0; j < HEIGHT; j++) {
                SPipe pipe = GetSlot(i, j).Pipe;
                if (pipe != null && pipe.PipeType == EPipeType.Colored) {
                    Vector3 val = new Vector3(pipe.X, pipe.Y, 0);
                    List<SPipe> neighbours = GetNeighboursPipes(pipe.X, pipe.Y);

                    int coloredCount = 0;
                    for (int k = 0; k < neighbours.Count; k++) {
                        if (neighbours[k].PipeType == EPipeType.Colored) {
                            coloredCount++;
                        }
                    }

                    if (coloredCount == 0) {
                        return GetSlot(i, j);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Runs only in Play, only for an unseen tutorial, and only while the marked slot still holds a
    /// universal Colored pipe. The popup is centred horizontally and sits 550 units into the other
    /// half of the screen. The hand sits 50 below and 50 towards the centre, tilted 45 degrees.
    /// </summary>
    private bool TryToShowUniversalTutor() {
        if (!IsPlay() || _universalPipeWasAddedAt.x < 0) {
            return false;
        }

        if (Singleton<GameManager>.Instance.Player.IsTutorialShowed("UNIVERSAL_TUTOR")) {
            return false;
        }

        SSlot slot = GetSlot(_universalPipeWasAddedAt.x, _universalPipeWasAddedAt.y);
        if (!slot || !slot.Pipe || slot.Pipe.PipeType != EPipeType.Colored || ((Pipe_Colored)slot.Pipe).AColor != Consts.UNIVERSAL_PIPE_COLOR) {
            return false;
        }

        Vector2 popupPos = Vector2.zero;
        Vector2 blockPos = Vector2.zero;
        Vector2 tutorPos = Vector2.zero;
        float handAngle = 0;

        Vector2 localPipePos = ConvertPositionFromLocalToScreenSpace(slot.transform.position);
        blockPos = slot.transform.position;

        tutorPos = localPipePos;
        tutorPos.y -= 50f;

        popupPos = localPipePos;
        popupPos.x = 0.0f;

        if (popupPos.y < 0) {
            popupPos.y += 550f;
        } else {
            popupPos.y -= 550f;
        }

        if (tutorPos.x > 0) {
            handAngle = -45f;
            tutorPos.x -= 50f;
        } else {
            handAngle = 45f;
            tutorPos.x += 50f;
        }

        _tutorPopup.SetPosForPopup("UNIVERSAL_TUTOR", popupPos);
        _tutorPopup.SetPosForTutorsHand("UNIVERSAL_TUTOR", tutorPos);
        _tutorPopup.SetPosForBlockerWithHole("UNIVERSAL_TUTOR", blockPos);
        _tutorPopup.SetRotationForHand("UNIVERSAL_TUTOR", handAngle);
        _tutorPopup.ShowTutorPopup("UNIVERSAL_TUTOR");

        return true;
    }

    /// <summary>
    /// Same layout as the universal tutorial, but for the first isolated coloured pipe, with a
    /// popup offset of 445 below centre and 478 above.
    /// </summary>
    private void TryToShowAloneTutor() {
        if (!IsPlay()) {
            return;
        }

        if (Singleton<GameManager>.Instance.Player.IsTutorialShowed("ALONE_TUTOR")) {
            return;
        }

        SSlot slot = GetAloneColoredPipeSlot();
        if (!slot) {
            return;
        }

        Vector2 popupPos = Vector2.zero;
        Vector2 blockPos = Vector2.zero;
        Vector2 tutorPos = Vector2.zero;
        float handAngle = 0;

        Vector2 localPipePos = ConvertPositionFromLocalToScreenSpace(slot.transform.position);
        blockPos = slot.transform.position;

        tutorPos = localPipePos;
        tutorPos.y -= 50f;

        popupPos = localPipePos;
        popupPos.x = 0.0f;

        if (popupPos.y < 0) {
            popupPos.y += 445f;
        } else {
            popupPos.y -= 478f;
        }

        if (tutorPos.x > 0) {
            handAngle = -45f;
            tutorPos.x -= 50f;
        } else {
            handAngle = 45f;
            tutorPos.x += 50f;
        }

        _tutorPopup.SetPosForPopup("ALONE_TUTOR", popupPos);
        _tutorPopup.SetPosForTutorsHand("ALONE_TUTOR", tutorPos);
        _tutorPopup.SetPosForBlockerWithHole("ALONE_TUTOR", blockPos);
        _tutorPopup.SetRotationForHand("ALONE_TUTOR", handAngle);
        _tutorPopup.ShowTutorPopup("ALONE_TUTOR");
    }

    /// <summary>
    /// Fisher-Yates shuffle in place using Unity's generator, so it follows the seed set for a
    /// level. The int Range excludes its upper bound, so k runs over 0..n. Lists of 0 or 1 items
    /// are left as they are.
    /// </summary>
    public static void ShuffleList<T>(List<T> list) {
        int n = list.Count;
        while (n > 1) {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
