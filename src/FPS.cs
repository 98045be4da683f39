/*
 * Shows the average frame rate, scaled by Time.timeScale, over each half-second window in the
 * attached Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class fps : MonoBehaviour
{
    private float accum = 0, frames = 0;
    private float updateInterval = 0.5f;
    private Text txt;
    private float timeleft;

    void Start()
    {
        timeleft = updateInterval;
        txt = this.gameObject.GetComponent<Text>();
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Each frame adds its instantaneous rate, so 0.02 s per frame at scale 1 adds 50;
        // zero-length frames add nothing but are still counted.
        accum += Time.deltaTime > 0 ? Time.timeScale / Time.deltaTime : 0;
        ++frames;

        if (timeleft <= 0.0)
        {
            txt.text = (accum / frames) + "";
            timeleft = updateInterval;
            accum = 0;
            frames = 0;
        }
    }
}
