// Stand-in for UnityEngine (Unity engine): Screen, display and cursor state held in memory (a 1920x1080 display by default); no window exists. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public struct RefreshRate : IEquatable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public bool Equals(RefreshRate o) => (ulong)numerator * o.denominator == (ulong)o.numerator * denominator;
        public override bool Equals(object o) => o is RefreshRate r && Equals(r);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString("0.##");
    }

    public struct Resolution : IEquatable<Resolution>
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate
        {
            get => (int)Math.Round(refreshRateRatio.value);
            set => refreshRateRatio = new RefreshRate { numerator = (uint)Math.Max(0, value), denominator = 1 };
        }
        public bool Equals(Resolution o) => width == o.width && height == o.height && refreshRateRatio.Equals(o.refreshRateRatio);
        public override bool Equals(object o) => o is Resolution r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(width, height, refreshRate);
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio}Hz";
    }

    public struct DisplayInfo : IEquatable<DisplayInfo>
    {
        public ulong handle;
        public int width;
        public int height;
        public RefreshRate refreshRate;
        public string name;
        public bool Equals(DisplayInfo o) => handle == o.handle && width == o.width && height == o.height && name == o.name;
        public override bool Equals(object o) => o is DisplayInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(handle, width, height, name);
    }

    public static class Screen
    {
        static readonly DisplayInfo display = new DisplayInfo
        {
            handle = 1, width = 1920, height = 1080, name = "Display 1",
            refreshRate = new RefreshRate { numerator = 60, denominator = 1 },
        };

        static Screen()
        {
            EngineHost.Resetting += () => { width = 1920; height = 1080; fullScreenMode = FullScreenMode.FullScreenWindow; mainWindowPosition = default; };
        }

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Vector2Int mainWindowPosition { get; private set; }

        public static Resolution currentResolution => new Resolution { width = display.width, height = display.height, refreshRateRatio = display.refreshRate };

        // Common 16:9, 16:10, 21:9 and 4:3 modes up to the display size, ascending like Unity lists them.
        public static Resolution[] resolutions
        {
            get
            {
                int[,] modes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1440, 900 }, { 1600, 900 },
                                 { 1680, 1050 }, { 1920, 1080 }, { 1920, 1200 }, { 2560, 1080 }, { 2560, 1440 }, { 3440, 1440 }, { 3840, 2160 } };
                var list = new List<Resolution>();
                for (int i = 0; i < modes.GetLength(0); i++)
                    if (modes[i, 0] <= display.width && modes[i, 1] <= display.height)
                        list.Add(new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRateRatio = display.refreshRate });
                return list.ToArray();
            }
        }

        /// <summary>
        /// preferredRefreshRate is ignored in this stub, unlike Unity, which uses it to pick the
        /// display mode; currentResolution stays the display's size whatever is set here.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static DisplayInfo mainWindowDisplayInfo => display;
        /// <summary>
        /// The layout always holds this single display in this stub, unlike Unity, which lists
        /// every connected display.
        /// </summary>
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout) { displayLayout.Clear(); displayLayout.Add(display); }

        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            // The display argument is ignored and the operation is already done on return in this
            // stub, unlike Unity, which moves the window onto that display asynchronously.
            mainWindowPosition = position;
            return AsyncOperation.Done();
        }
    }

    public static class Cursor
    {
        static Cursor() { EngineHost.Resetting += () => { visible = true; lockState = CursorLockMode.None; texture = null; }; }

        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static Texture2D texture { get; private set; }
        /// <summary>
        /// hotspot and cursorMode are ignored in this stub; Unity uses them to place and draw the
        /// cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }
}
