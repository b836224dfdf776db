// Stand-in for Unity's engine (UnityEngine): Screen, a virtual landscape screen that keeps the resolution, orientation and settings it is given.
namespace UnityEngine
{
    public static class Screen
    {
        static int _width = 1920;
        static int _height = 1080;
        static bool _fullScreen = true;

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        /// <summary>
        /// The dpi is fixed at 96 here, unlike Unity, which reports the actual screen's DPI.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
            _fullScreen = fullscreen;
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        static int _level = 3;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }
    }
}
