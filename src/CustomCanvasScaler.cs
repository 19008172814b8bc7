/*
 * A CanvasScaler that measures the canvas's world camera in pixels and falls back to the full
 * screen only when there is no camera, so a UI on a camera with a partial viewport scales to that
 * viewport. A secondary display's rendering size still overrides either. It then applies the stock
 * three match modes and hands the factor and pixels-per-unit to the base setters.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class CustomCanvasScaler : CanvasScaler
{
    [System.NonSerialized] private Canvas m_RootCanvas;
 
    private const float kLogBase = 2;
 
    protected override void OnEnable()
    {
        // Cached before base.OnEnable, so the canvas is already set when a scaling pass reads it.
        m_RootCanvas = GetComponent<Canvas>();
        base.OnEnable();
    }
 
    protected override void HandleScaleWithScreenSize()
    {
        Vector2 screenSize;
        if (m_RootCanvas.worldCamera != null)
        {
            // A camera viewport covering half of a 1920x1080 screen gives 960x1080 here instead of
            // 1920x1080.
            screenSize = new Vector2(m_RootCanvas.worldCamera.pixelWidth, m_RootCanvas.worldCamera.pixelHeight);
        }
        else
        {
            screenSize = new Vector2(Screen.width, Screen.height);
        }
 
        // Multiple display support only when not the main display. For display 0 the reported
        // resolution is always the desktops resolution since its part of the display API,
        // so we use the standard none multiple display method. (case 741751)
        int displayIndex = m_RootCanvas.targetDisplay;
        if (displayIndex > 0 && displayIndex < Display.displays.Length)
        {
            Display disp = Display.displays[displayIndex];
            screenSize = new Vector2(disp.renderingWidth, disp.renderingHeight);
        }
 
        float scaleFactor = 0;
        switch (m_ScreenMatchMode)
        {
            case ScreenMatchMode.MatchWidthOrHeight:
                {
                    // We take the log of the relative width and height before taking the average.
                    // Then we transform it back in the original space.
                    // the reason to transform in and out of logarithmic space is to have better behavior.
                    // If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
                    // In normal space the average would be (0.5 + 2) / 2 = 1.25
                    // In logarithmic space the average is (-1 + 1) / 2 = 0
                    float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                    float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                    // With a match of 0 only width counts: a 960-wide view on a 1920 reference
                    // gives log2(0.5) = -1 and a scale of 0.5.
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                    break;
                }
            case ScreenMatchMode.Expand:
                {
                    // The smaller ratio makes the whole reference fit: 1280x1080 against 1920x1080
                    // gives min(0.667, 1) = 0.667.
                    scaleFactor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                    break;
                }
            case ScreenMatchMode.Shrink:
                {
                    // The larger ratio fills the view and may crop, so the same case gives 1.
                    scaleFactor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                    break;
                }
        }
 
        SetScaleFactor(scaleFactor);
        SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
    }
}
