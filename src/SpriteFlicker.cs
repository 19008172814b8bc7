/*
 * Makes a sprite's alpha flicker around its starting value: at a fixed rate, alpha is reset to the
 * original plus a random offset, so offsets never accumulate.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteFlicker : MonoBehaviour
{
    public float flickersPerSecond = 15;
    public float flickerRangeMin = -0.1f;
    public float flickerRangeMax = 0.1f;

    private SpriteRenderer spriteRenderer;
    private Color spriteRendererColor;
    private float lightAlpha;
    private TimerHelper timer;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRendererColor = spriteRenderer.color;
        lightAlpha = spriteRendererColor.a;
        timer = TimerHelper.Create();
    }

    void Update()
    {
        // The interval in milliseconds is 1000 / flickersPerSecond; 15 per second gives about 66.7
        // ms.
        if (timer.GetMillisecs() > 1 / flickersPerSecond * 1000)
        {
            float newAlpha = lightAlpha;
            newAlpha += Random.Range(flickerRangeMin, flickerRangeMax);
            spriteRenderer.color = new Color(spriteRendererColor.r, spriteRendererColor.g, spriteRendererColor.b, newAlpha);
            timer.Reset();
        }
    }
}
