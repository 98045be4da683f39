/*
 * Creates the GameBoard object and every prefab and HUD piece it reads, wiring each into the
 * board's fields, then builds the tutorial popup. Build keeps a fixed order: BuildHud first makes
 * GameHud, the queue panel and the moves panel, and Tutor then finds the booster buttons under
 * GameHud by name and reads those two panels back from the board. The three HUD roots stay in
 * static fields, overwritten on each Build, so GameSceneBuilder can group them into the sets that
 * GameFlow shows for each game mode. Pieces, slots, steps, effects and popups are built as prefabs
 * and handed to the board and its helpers.
 */
using System.Collections.Generic;
using System.Linq;
using MELDENEX;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// The board (GameBoard with its slot, step and pipe prefabs), the game HUD it reads (queue pair,
    /// moves, level, boosters) and the tutorial popup.
    /// </summary>
    public static class BoardBuilder
    {
        /// <summary>
        /// Number of decoration renderers on the board, named Decoration0 to Decoration5, each
        /// drawing the matching decoration_ sprite and each left inactive.
        /// </summary>
        public const int DECORATIONS = 6;
        /// <summary>Length of one rabbit hop; six hops carry a rabbit across the board.</summary>
        public const float JUMP_TIME = 0.25f;

        /// <summary>
        /// GameHud holds what both modes share (home button, queue, boosters), LeveledHud the level
        /// and moves panels, and EndlessHud the mode label and points; GameSceneBuilder pairs
        /// GameHud with one of the other two.
        /// </summary>
        public static GameObject GameHud, LeveledHud, EndlessHud;

        /// <summary>
        /// The canvas is GameSceneBuilder's screen-space canvas, and dailyBonusButton is the main
        /// menu's WeeklyReward object, which ends up as the tutorial's DaylyBonusObject.
        /// </summary>
        public static GameBoard Build(Transform canvas, GameMenuUIController menu, GameObject dailyBonusButton)
        {
            GameObject root = Ui.Root("GameBoard");
            var board = root.Add<GameBoard>();
            board.SlotsContainer = root.Child("SlotsContainer").transform;
            board.BumpShakeObject = root.Child("BumpShake");
            board.Decorations = Enumerable.Range(0, DECORATIONS)
                .Select(i => Ui.Renderer("Decoration" + i, root.transform, "decoration_" + i).gameObject.Inactive()).ToList();
            board.Sprites = new List<Sprite>();
            board.SSlotPrefab = SlotPrefab();
            board.SStepPrefab = StepPrefab();
            // One coloured piece prefab per colour index from 0 to CLASSIC_GAME_COLORS inclusive,
            // so the list holds one more entry than there are colours; ColoredPrefab gives the
            // universal sprite to whichever index equals UNIVERSAL_PIPE_COLOR.
            board.ColoredPipesPrefabs = Enumerable.Range(0, Consts.CLASSIC_GAME_COLORS + 1).Select(ColoredPrefab).ToList();
            // Indexed by EPipeType value from 0 up to but not including Last; the Colored slot
            // reuses colour 0's prefab, and any type PipePrefab has no case for gets a null entry.
            board.PipesPrefabs = Enumerable.Range(0, (int)EPipeType.Last)
                .Select(i => i == (int)EPipeType.Colored ? board.ColoredPipesPrefabs[0] : PipePrefab((EPipeType)i)).ToList();
            board.MatchEffectPrefab = Effect("MatchEffect");
            board.OutOfPossibleMovesPrefab = Popup("OutOfPossibleMoves", "No more moves! Shuffling...");
            board.FiveMovesLeftPrefab = Popup("FiveMovesLeft", "5 moves left!");
            // The animation controller gets two prefabs, each with its drawn sprite as a child: a
            // firework (Rocket child) and a hammer (Sprite child).
            board.BoosterAnimations = root.Add<BoosterAnimationController>(a => {
                a.FireworkPrefab = Ui.Prefab("Firework");
                Ui.Renderer("Rocket", a.FireworkPrefab.transform, "firework");
                a.HammerPrefab = Ui.Prefab("Hammer");
                Ui.Renderer("Sprite", a.HammerPrefab.transform, "hammer");
            });
            board.EndlessQueue = root.Add<EndlessQueue>();
            board.GameMenuUIController = menu;

            // BuildHud has to come before Tutor, because Tutor looks up the boosters under GameHud
            // and reads AQueuePanel and AMovesPanel, all of which BuildHud sets.
            BuildHud(canvas, board);
            board._tutorPopup = Tutor(canvas, board, dailyBonusButton);
            // Registered under these names for TutorPopup to load; only Level1Tutorial gets the
            // hand.
            Resources.RegisterPrefab("Level1Tutorial", TutorialMask("Level1Tutorial", true));
            Resources.RegisterPrefab("TutorialBlocker", TutorialMask("TutorialBlocker", false));
            return board;
        }

        // ---- HUD ----

        static void BuildHud(Transform canvas, GameBoard board)
        {
            // Same size as the canvas, 1080 by 1920 at 0,0, so it covers the whole screen like
            // LeveledHud and EndlessHud below.
            GameHud = Ui.Rect("GameHud", canvas, 0f, 0f, 1080f, 1920f);
            Transform t = GameHud.transform;
            Ui.Button("Home", t, board.GoHome, "Home", -420f, 880f, 160f, 100f);

            // The queue panel gets its own Canvas, which the tutorial later reads as
            // Canvas_QueuePanel.
            GameObject queue = Ui.Rect("QueuePanel", t, 0f, 760f, 400f, 160f);
            queue.Add<Canvas>();
            var panel = queue.Add<QueuePanel>();
            // The current pair sits at x -80 and 80 and the next pair further right at 200 and
            // 280, each a 120 px chip image.
            panel.Pipes = new List<SequencePipe> { QueuePipe("Pipe0", queue, -80f), QueuePipe("Pipe1", queue, 80f) };
            panel.PipesNext = new List<SequencePipe> { QueuePipe("Next0", queue, 200f), QueuePipe("Next1", queue, 280f) };
            panel.AddingUniversalPipeEffect = Effect("AddingUniversalPipeEffect");
            GameObject x2 = Ui.Prefab("X2Popup", true);
            x2.Group();
            Ui.Text("Text", x2.transform);
            panel.X2PopupPrefab = x2;
            board.AQueuePanel = panel;

            // Three boosters 300 px apart along the bottom; Swap and Hammer are marked selectable,
            // Fireworks is not.
            GameObject boosters = Ui.Rect("Boosters", t, 0f, -820f, 1000f, 200f);
            Booster(boosters, "Swap", EBoosterType.Swap2, true, -300f);
            Booster(boosters, "Hammer", EBoosterType.DestroySelected, true, 0f);
            Booster(boosters, "Fireworks", EBoosterType.DestroyRandomX, false, 300f);

            LeveledHud = Ui.Rect("LevelHud", canvas, 0f, 0f, 1080f, 1920f);
            GameObject moves = Ui.Rect("MovesPanel", LeveledHud.transform, 380f, 760f, 250f, 160f);
            // Its own Canvas, read by the tutorial as Canvas_MovesPanel.
            moves.Add<Canvas>();
            moves.Add<MovesPanel>(m => m.AText = Ui.Text("Moves", moves.transform));
            GameObject level = Ui.Rect("LevelPanel", LeveledHud.transform, -380f, 760f, 250f, 160f);
            board.ALevelPanel = level.Add<LevelPanel>(l => l.AText = Ui.Text("Level", level.transform));
            // Tutor reads this panel's Canvas and RectTransform through the board, so it must be
            // set before Tutor runs.
            board.AMovesPanel = moves.GetComponent<MovesPanel>();

            EndlessHud = Ui.Rect("EndlessHud", canvas, 0f, 0f, 1080f, 1920f);
            Ui.Text("Mode", EndlessHud.transform, "Endless", -380f, 760f);
            // Points sit at 380,760, where the moves panel sits in the leveled HUD, and the
            // Endless label at -380,760, where the level panel sits.
            EndlessHud.Add<PointsPanel>(p => p.AText = Ui.Text("Points", EndlessHud.transform, "0", 380f, 760f));
        }

        static SequencePipe QueuePipe(string name, GameObject parent, float x)
        {
            // Each queue slot starts with the chip_0 sprite; the SequencePipe gets this same image
            // as its Icon.
            var image = Ui.Image(name, parent.transform, "chip_0", x, 0f, 120f, 120f);
            return image.gameObject.Add<SequencePipe>(p => p.Icon = image);
        }

        static void Booster(GameObject parent, string name, EBoosterType type, bool selectable, float x)
        {
            // Each booster is a 180 px square with its own Canvas (one per booster for the
            // tutorial), a back image, an icon named booster_ plus the booster's name, and a Count
            // child offset 60,-60 toward the lower right that holds the amount text.
            GameObject go = Ui.Rect(name, parent.transform, x, 0f, 180f, 180f);
            go.Add<Canvas>();
            Image back = go.Add<Image>();
            back.sprite = Ui.Sprite("booster_back");
            GameObject icon = Ui.Image("Icon", go.transform, "booster_" + name).gameObject;
            GameObject count = Ui.Rect("Count", go.transform, 60f, -60f, 60f, 60f);
            var button = go.Add<BoosterButton>();
            button.BoosterType = type;
            button.SelectableBooster = selectable;
            button.Group = go.GetComponent<CanvasGroup>();
            button.BackImage = back;
            button.IconTransform = icon.transform;
            button.CountGameObject = count;
            button.AmountGroup = count.Group();
            button.AmountText = Ui.Text("Amount", count.transform);
            // The free-boosters popup reads "+" followed by BOOSTER_BUY_AMOUNT.
            button.AddFreeBoostersPrefab = Popup("AddFreeBoosters", "+" + Consts.BOOSTER_BUY_AMOUNT);
        }

        // ---- tutorial ----

        static TutorPopup Tutor(Transform canvas, GameBoard board, GameObject dailyBonusButton)
        {
            // The tutor root covers the screen; inside it Popup is the 800 by 400 box with the
            // text and OK button, and TutorHand is a separate 150 px object holding the hand and
            // arrow images.
            GameObject go = Ui.Rect("TutorPopup", canvas, 0f, 0f, 1080f, 1920f);
            var tutor = go.Add<TutorPopup>();
            GameObject popup = Ui.Rect("Popup", go.transform, 0f, 0f, 800f, 400f);
            tutor.AGameObject = popup;
            tutor.ATransform = popup.GetComponent<RectTransform>();
            tutor.Group = popup.Group();
            tutor.AText = Ui.Text("Text", popup.transform, "", 0f, 30f);
            // Host's click command finds objects by name, so this button is reached as TutorialOk.
            tutor.CloseButton = Ui.Button("TutorialOk", popup.transform, tutor.CloseButtonOnCLick, "OK", 0f, -140f, 200f, 80f);
            GameObject hand = Ui.Rect("TutorHand", go.transform, 0f, 0f, 150f, 150f);
            tutor.TutorHandObject = hand;
            tutor.TutorHandTransform = hand.GetComponent<RectTransform>();
            tutor.TutorHandGroup = hand.Group();
            tutor.Hand = Ui.Image("Hand", hand.transform, "tutorial_hand").gameObject;
            tutor.Arrow = Ui.Image("Arrow", hand.transform, "tutorial_arrow").gameObject;

            // These lookups use the names Booster gives in BuildHud; if one is renamed, Find
            // returns null and the GetComponent calls below throw.
            Transform boosters = GameHud.transform.Find("Boosters");
            tutor.Booster_Swap2 = (RectTransform)boosters.Find("Swap");
            tutor.Booster_DestroySelected = (RectTransform)boosters.Find("Hammer");
            tutor.Booster_DestroyRandomX = (RectTransform)boosters.Find("Fireworks");
            tutor.Canvas_Swap2 = tutor.Booster_Swap2.GetComponent<Canvas>();
            tutor.Canvas_DestroySelected = tutor.Booster_DestroySelected.GetComponent<Canvas>();
            tutor.Canvas_DestroyRandomX = tutor.Booster_DestroyRandomX.GetComponent<Canvas>();
            tutor.Canvas_QueuePanel = board.AQueuePanel.GetComponent<Canvas>();
            tutor.Canvas_MovesPanel = board.AMovesPanel.GetComponent<Canvas>();
            tutor.MovesPanelTransform = (RectTransform)board.AMovesPanel.transform;
            tutor.DaylyBonusObject = dailyBonusButton;
            return tutor;
        }

        /// <summary>The dimming fader with a mask hole (and a hand for the swipe tutorial) that TutorPopup loads by name.</summary>
        static GameObject TutorialMask(string name, bool hand)
        {
            // The mask child carries a SpriteMask with the tutorial_mask sprite, and the Fader
            // renderer sits on the root beside it.
            GameObject go = Ui.Prefab(name);
            SpriteMask mask = go.Child("Mask").Add<SpriteMask>();
            mask.sprite = Ui.Sprite("tutorial_mask");
            // The hand is made a child of the mask, not of the root.
            if (hand) Ui.Renderer("Hand", mask.transform, "tutorial_hand");
            Ui.Renderer("Fader", go.transform, "tutorial_fader");
            return go;
        }

        // ---- prefabs ----

        static GameObject Effect(string name)
        {
            // Effect prefabs carry only a ParticleSystem and no sprite.
            GameObject go = Ui.Prefab(name);
            go.Add<ParticleSystem>();
            return go;
        }

        /// <summary>A text popup that GameBoard or a booster puts on the canvas.</summary>
        static GameObject Popup(string name, string text)
        {
            GameObject go = Ui.Prefab(name, true);
            go.Group();
            Ui.Text("Text", go.transform, text);
            return go;
        }

        static GameObject SlotPrefab()
        {
            // Slot and step prefabs are each a sprite renderer plus their script, with no
            // children.
            GameObject go = Ui.Prefab("SSlot");
            go.Add<SpriteRenderer>().sprite = Ui.Sprite("slot");
            go.Add<SSlot>();
            return go;
        }

        static GameObject StepPrefab()
        {
            GameObject go = Ui.Prefab("SStep");
            go.Add<SpriteRenderer>().sprite = Ui.Sprite("step");
            go.Add<SStep>();
            return go;
        }

        /// <summary>A piece prefab: the script with its type and colour, and a Body child that is drawn.</summary>
        static T Piece<T>(string name, EPipeType type, int color, string sprite, out GameObject go) where T : SPipe
        {
            // Sets type and colour on the new script and adds a Body child that draws the sprite;
            // callers add further children and effects afterwards.
            go = Ui.Prefab(name);
            var pipe = go.Add<T>();
            pipe.PipeType = type;
            pipe.AColor = color;
            pipe.Body = Ui.Renderer("Body", go.transform, sprite).gameObject;
            return pipe;
        }

        static GameObject ColoredPrefab(int color)
        {
            // For example colour 3 draws chip_3, while the colour equal to UNIVERSAL_PIPE_COLOR
            // draws chip_universal.
            string sprite = color == Consts.UNIVERSAL_PIPE_COLOR ? "chip_universal" : "chip_" + color;
            var pipe = Piece<Pipe_Colored>("Pipe_Colored_" + color, EPipeType.Colored, color, sprite, out GameObject go);
            // Each colour gets its own explode effect named ChipExplode_ plus the colour.
            pipe.ExplodeEffect = Effect("ChipExplode_" + color);
            return go;
        }

        static GameObject PipePrefab(EPipeType type)
        {
            // Every case fills go through Piece's out parameter before returning it.
            GameObject go;
            switch (type) {
                case EPipeType.Blocker: {
                    // Colour 0 a stump (sinks with its row), 1-2 stones (also fall into a gap below), 3-4 fixed rocks.
                    var p = Piece<Pipe_Blocker>("Pipe_Blocker", type, 0, "blocker_back", out go);
                    // The icon starts as blocker_0; Sprites holds blocker_0 to blocker_4 and DXYs
                    // five zero offsets, one entry for each of the colours 0 to 4 described above.
                    p.Icon = Ui.Renderer("Icon", go.transform, "blocker_0");
                    p.Sprites = Enumerable.Range(0, 5).Select(i => Ui.Sprite("blocker_" + i)).ToList();
                    p.DXYs = Enumerable.Range(0, 5).Select(i => Vector2.zero).ToList();
                    return go;
                }
                case EPipeType.Key: {
                    // The root draws the rabbit's shadow; the Rabbit child draws the rabbit and
                    // carries the Animator and RabbitController.
                    var p = Piece<Pipe_Key>("Pipe_Key", type, 0, "rabbit_shadow", out go);
                    GameObject rabbit = go.Child("Rabbit");
                    Ui.Renderer("Sprite", rabbit.transform, "rabbit");
                    p.AAnimator = rabbit.Add<Animator>();
                    p.AAnimator.runtimeAnimatorController = RabbitAnimator();
                    var controller = rabbit.Add<RabbitController>();
                    // RabbitController's fields are private and set by name: _animator is the
                    // Rabbit child's Animator, while _transform is the piece root rather than the
                    // Rabbit child.
                    Ui.SetPrivate(controller, "_animator", p.AAnimator);
                    Ui.SetPrivate(controller, "_transform", go.transform);
                    p.AGameObject = rabbit;
                    return go;
                }
                case EPipeType.KeyHole:
                    // The KeyHole prefab is named Pipe_Carrot and has only its body.
                    Piece<Pipe_Keyhole>("Pipe_Carrot", type, 0, "carrot", out go);
                    return go;
                case EPipeType.Hole:
                    Piece<Pipe_Hole>("Pipe_Hole", type, 0, "hole", out go);
                    return go;
                case EPipeType.BunnyHole: {
                    var p = Piece<Pipe_Bunnyhole>("Pipe_Bunnyhole", type, 0, "bunnyhole", out go);
                    p.Icon = Ui.Renderer("Icon", go.transform, "bunnyhole_arrow");
                    p.ExplodeEffect = Effect("BunnyholeExplode");
                    return go;
                }
                case EPipeType.Balloon: {
                    var p = Piece<Pipe_Balloon>("Pipe_Cloud", type, 0, "cloud_body", out go);
                    // The three cloud renderers live under CloudContainer, and each is stored both
                    // as a renderer and as its GameObject.
                    GameObject container = go.Child("CloudContainer");
                    p.CloudContainer = container;
                    p.CloudLight = Ui.Renderer("CloudLight", container.transform, "cloud_light");
                    p.CloudDark = Ui.Renderer("CloudDark", container.transform, "cloud_dark");
                    p.CloudLightning = Ui.Renderer("CloudLightning", container.transform, "cloud_lightning");
                    p.CloudLightObject = p.CloudLight.gameObject;
                    p.CloudDarkObject = p.CloudDark.gameObject;
                    p.CloudLightningObject = p.CloudLightning.gameObject;
                    return go;
                }
                case EPipeType.ChangeColor: {
                    var p = Piece<Pipe_ChangeColor>("Pipe_ChangeColor", type, 0, "chip_0", out go);
                    p.Rainbow = Ui.Renderer("Rainbow", go.transform, "rainbow");
                    p.ChipGlow = Ui.Renderer("Glow", go.transform, "chip_glow_0");
                    // One chip sprite and one glow sprite per classic colour; the piece starts
                    // showing colour 0.
                    p.ColoredSprites = Ui.Sprites("chip_", Consts.CLASSIC_GAME_COLORS);
                    p.GlowSprites = Ui.Sprites("chip_glow_", Consts.CLASSIC_GAME_COLORS);
                    p.ExplodeEffect = Effect("ChangeColorExplode");
                    return go;
                }
                case EPipeType.BombCounter: {
                    var p = Piece<Pipe_ColoredWithCounter>("Pipe_Bomb", type, 0, "bomb", out go);
                    GameObject counter = go.Child("Counter");
                    GameObject number = counter.Child("Number");
                    // Two digits 0.3 apart, drawn from digit sprites 0 to 9.
                    p.VisualCounter = number.Add<MapLevelNumber>(n => {
                        n.DigitSprites = Ui.Sprites("digit_", 10);
                        n.Digits = Enumerable.Range(0, 2).Select(d => Ui.Renderer("Digit" + d, number.transform, "digit_0", d * 0.3f)).ToArray();
                    });
                    p.ExplodeEffect = Effect("BombExplode");
                    return go;
                }
                // Any type without a case gets null; Colored never reaches here because Build
                // takes its prefab from ColoredPipesPrefabs.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The rabbit's controller: a hop (Jump trigger) that calls PlayJumpSound as it starts and
        /// OnEndAnimation("Rabbit_Jump") as it ends; idles and joy clips whose OnEndAnimation sets
        /// IdleType / JoyIdleType, which pick the next clip.
        /// </summary>
        static RuntimeAnimatorController RabbitAnimator()
        {
            // Clip adds a state and, at the end of its length, an OnEndAnimation event that passes
            // the state's own name.
            var c = new RuntimeAnimatorController();
            void Clip(string state, float length, string next)
            {
                c.AddState(state, length, next);
                c.AddEvent(state, length, "OnEndAnimation", state);
            }
            // StartPose plays for 0.5 s and moves on to Rabbit_Idle1 with no end event.
            c.AddState("StartPose", 0.5f, "Rabbit_Idle1");
            // Rabbit_Idle1 loops into itself, and Rabbit_Idle2 and Rabbit_Idle3 each return to
            // Rabbit_Idle1 after 2 s.
            Clip("Rabbit_Idle1", 2f, "Rabbit_Idle1");
            Clip("Rabbit_Idle2", 2f, "Rabbit_Idle1");
            Clip("Rabbit_Idle3", 2f, "Rabbit_Idle1");
            // IdleType picks the idle clip through integer transitions for the values 0 and 3.
            c.AddIntegerTransition("IdleType", 0, "Rabbit_Idle1");
            c.AddIntegerTransition("IdleType", 3, "Rabbit_Idle3");
            // A hop lasts JUMP_TIME, so six hops take 6 * 0.25 = 1.5 s; PlayJumpSound fires at
            // time 0 of the clip.
            Clip("Rabbit_Jump", JUMP_TIME, "Rabbit_Idle1");
            c.AddEvent("Rabbit_Jump", 0f, "PlayJumpSound");
            c.AddTrigger("Jump", "Rabbit_Jump");
            // The joy clips are given no next state.
            Clip("Rabbit_Joy", 1f, null);
            Clip("Rabbit_Joy_2", 1f, null);
            // For i from 1 to 3, JoyIdleType i selects Rabbit_Joy_Idle_i, each 1.5 s long.
            for (int i = 1; i <= 3; i++) {
                Clip("Rabbit_Joy_Idle_" + i, 1.5f, null);
                c.AddIntegerTransition("JoyIdleType", i, "Rabbit_Joy_Idle_" + i);
            }
            c.DefaultState = "StartPose";
            return c;
        }
    }
}
