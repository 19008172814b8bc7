// Stand-in for UnityEngine.Screen, FullScreenMode, Display, Cursor, QualitySettings and Input: settable platform state.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        // Also resets the other platform stand-ins in this file.
        internal static void ResetState()
        {
            width = 1920;
            height = 1080;
            fullScreenMode = FullScreenMode.FullScreenWindow;
            Cursor.visible = true;
            QualitySettings.vSyncCount = 1;
            Input.mousePosition = Vector3.zero;
        }
    }

    // One display, rendering at the screen's size.
    public class Display
    {
        public static Display[] displays = { new Display() };

        Display() { }

        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Input
    {
        // Settable stand-in extra: the host or a test places the mouse (screen pixels).
        public static Vector3 mousePosition { get; set; }
    }
}
