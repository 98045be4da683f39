/// <summary>
/// Game values. The static (non-const) ones change at run time: IS_TOUCH_DEVICE on the first touch,
/// the ENDLESS_* ones from RemoteSettings (GameBoard.ApplyRemoteSettings).
/// </summary>
public static class Consts
{
    // Board and chips
    public const int CLASSIC_GAME_COLORS = 5;
    /// <summary>
    /// Defined as the colour count itself, 5, so it moves along with CLASSIC_GAME_COLORS.
    /// </summary>
    public const int UNIVERSAL_PIPE_COLOR = CLASSIC_GAME_COLORS;
    /// <summary>
    /// EndlessQueue passes this as the value argument of each blocker pipe it creates.
    /// </summary>
    public const int NO_VALUE_NEEDED = -1;
    public const float PIPE_SIZE = 1.5f;
    public const int TRYES_TO_AVOID_SAME_COMBINATION = 5;

    // Rows states while the board settles
    public const int THIS_ROW_EMPTY = 0;
    public const int THIS_ROW_NOT_EMPTY = 1;
    public const int THIS_ROW_NOT_EMPTY_FROM_BLOCKER = 2;
    public const int NEW_PIPES_DONT_FALL_FROM_BLOCKER = 0;

    // Matching
    public const int WRONG_MATCH_NO_MATCH = -1;
    public const int RIGHT_MATCH = 1;
    public const long POINTS_FOR_MATCH = 10;
    public const long POINTS_FOR_RABBITS_RUN = 100;
    public const bool ADD_POINTS_FOR_MATCH = true;
    public const bool SHOW_ADD_POINTS_ANIMATION = true;

    // Input
    public static bool IS_TOUCH_DEVICE = false;
    public const int NO_TOUCHES = -1;
    public const bool START_SLIDE_ON_NO_MOUSE_DOWN = false;
    public const bool SLIDE_WITHOUT_MOUSE_UP = false;

    // Times (seconds)
    public const int MAX_FPS = 60;
    public const float MATCH_TIME = 0.3f;
    public const float PIPES_FALL_TIME = 0.2f;
    public const float PIPES_HIDE_TIME = 0.2f;
    public const float JELLY_EFFECT_TIME = 0.15f;
    public const float JELLY_EFFECT_DY = 0.1f;
    public const float RESHAFFLE_TIME = 0.05f;
    public const float DARK_SCREEN_SHOW_HIDE_TIME = 0.3f;
    public const float DELAY_TO_ANIMATION_OF_FIELD = 5f;
    public const float ANIMATION_OF_FIELD_TIME_BETWEEN_LINES = 0.05f;
    public const float BOOSTER_SWAP2_TIME = 0.1f;
    public const float ADD_POINTS_EFFECT_TIME = 0.5f;
    public const float POINTS_RASE_TIME = 1f;

    // Rabbit runs: six jumps fit in KEY_PIPE_MOVE_TIME.
    public const float KEY_PIPE_MOVE_TIME = 2f;
    public const float NO_RUNNING = 0f;
    public const float SKIP_RUNNING = -2f;

    // Leveled game
    public const int LEVELS_COUNT = 45;
    public const int MOVES_LEFT_TO_MESSAGE = 5;
    public const int ADDITIONAL_MOVES = 3;
    public const bool USE_LAST_CARROT_HELP = true;
    public const int LAST_CARROT_HELP_MOVES = 3;
    public const int WIN_TEXTS_COUNT = 4;
    public const int UNLOCK_ENDLES_AFTER = 4;
    public const int LEVELS_TO_DAILY_REWARDS = 5;
    public const int MOVES_REWARD_FIRSTVIDEO = 5;
    public const int MOVES_REWARD_SECONDVIDEO = 3;

    // Lives
    public const int MAX_LIVES_COUNT = 5;
    public const int MINUTES_FOR_NEW_LIFE = 30;
    public const int LIVES_REWARD_FIRSTVIDEO = 1;
    public const int LIVES_REWARD_SECONDVIDEO = 2;
    public const int ADDITIONAL_LIVES = 3;
    /// <summary>
    /// Tied to MAX_LIVES_COUNT, so both are 5 and change together.
    /// </summary>
    public const int ADDITIONAL_LIVES_MAX = MAX_LIVES_COUNT;

    // Boosters
    public const int BOOSTER_BUY_AMOUNT = 3;
    public const int BOOSTER_MAX_AMOUNT = 10;
    public const int BOOSTER_DESTROYRANDOMX_POWER = 5;
    public const int BOOSTER_DESTROYSELECTED_POWER = 2;

    // Endless game
    public static int ENDLESS_STRAIGHT_CARROTS_NEEDED = 3;
    /// <summary>
    /// On a turn when no carrot was taken, a new rabbit comes only once the player's
    /// straight-carrot counter has reached this, 10.
    /// </summary>
    public static int ENDLESS_MOVES_TO_STRAIGHT_CARROT = 10;
    /// <summary>
    /// No new rabbit is added while the player's endless carrot count is 3 or more.
    /// </summary>
    public static int ENDLESS_MAX_CARROTS_COUNT = 3;
    /// <summary>
    /// With START 10 and RATIO 12, EndlessQueue queues a stone on turns 10, 22, 34 and so on; turns
    /// before START never count.
    /// </summary>
    public static int ENDLESS_STONES_START = 10;
    /// <summary>
    /// Every RATIO must stay above zero, since IsTurnFor takes the remainder of the turn by it.
    /// </summary>
    public static int ENDLESS_STONES_RATIO = 12;
    /// <summary>
    /// Stumps (Hamp) come on turns 20, 35, 50 and so on.
    /// </summary>
    public static int ENDLESS_HAMPS_START = 20;
    public static int ENDLESS_HAMPS_RATIO = 15;
    /// <summary>
    /// Clouds come on turns 15, 25, 35; they wait in a counter until a turn where nothing fell lets
    /// them in.
    /// </summary>
    public static int ENDLESS_CLOUDS_START = 15;
    public static int ENDLESS_CLOUDS_RATIO = 10;
}
