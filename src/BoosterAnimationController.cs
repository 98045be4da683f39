using UnityEngine;

/// <summary>
/// The booster effects over the board: a firework rocket flying up to each chip the fireworks
/// booster breaks, and the hammer striking the chosen chip.
/// </summary>
public class BoosterAnimationController : MonoBehaviour
{
    private const float ROCKET_FLY_TIME = 0.6f;
    private const float ROCKET_MAX_DELAY = 0.3f;
    private const float HAMMER_SWING_TIME = 0.25f;
    private const float HAMMER_LIFE_TIME = 0.7f;

    public GameObject FireworkPrefab;
    public GameObject HammerPrefab;

    /// <summary>
    /// Launches a rocket from below the board to the chip; returns when it bursts there.
    /// </summary>
    public float PlayDestroyRandomXOnSlot(Vector3 pos)
    {
        float delay = Random.Range(0f, ROCKET_MAX_DELAY);
        Vector3 from = new Vector3(pos.x, GameBoard.DXDY.y - GameBoard.SlotSize * 2f, GameBoard.PipeZForMatch);
        Vector3 to = new Vector3(pos.x, pos.y, GameBoard.PipeZForMatch);

        GameObject rocket = Instantiate(FireworkPrefab, from, Quaternion.identity, transform);
        LeanTween.move(rocket, to, ROCKET_FLY_TIME).setDelay(delay).setEase(LeanTweenType.easeInSine).setOnComplete(() => {
            MusicManager.playSound("fireworks");
            Destroy(rocket);
        });

        return delay + ROCKET_FLY_TIME;
    }

    /// <summary>
    /// The hammer appears over the chip and strikes it.
    /// </summary>
    public void PlayHammerAnimationOnSlot(Vector3 pos)
    {
        Vector3 at = new Vector3(pos.x, pos.y, GameBoard.PipeZForMatch);
        GameObject hammer = Instantiate(HammerPrefab, at, Quaternion.identity, transform);
        hammer.transform.eulerAngles = new Vector3(0f, 0f, -45f);
        LeanTween.rotateZ(hammer, 30f, HAMMER_SWING_TIME).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
            MusicManager.playSound("hammer");
        });
        Destroy(hammer, HAMMER_LIFE_TIME);
    }
}
