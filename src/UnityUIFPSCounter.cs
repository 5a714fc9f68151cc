/*
 * Shows on a UI Text the average frame rate over each updateInterval, coloured by speed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIFPSCounter : MonoBehaviour
{
    public float updateInterval = 0.5f;

    private float accum;
    private int frames;
    private float timeleft;
    private Text text;

    void Start()
    {
        timeleft = updateInterval;
        text = GetComponent<Text>();
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Time.deltaTime is already scaled by timeScale, so this adds unscaled frames per second;
        // e.g. 30 frames of 1/60 s sum to 1800, averaging 60.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            string format = System.String.Format("{0:F2} FPS", fps);
            text.text = format;

            if (fps < 10)
                text.color = Color.red;
            else if (fps < 30)
                text.color = Color.yellow;
            else
                text.color = Color.black;

            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
