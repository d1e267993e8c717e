// Stand-in for the MediaPortal host (see README.md): the property store, the window registry with
// its history, and the skin folder.
using System.Collections.Generic;

namespace MediaPortal.GUI.Library
{
    public static class GUIPropertyManager
    {
        private static readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public static void SetProperty(string tag, string value)
        {
            lock (properties) properties[tag] = value;
        }

        public static string GetProperty(string tag)
        {
            string value;
            lock (properties) return properties.TryGetValue(tag, out value) ? value : "";
        }
    }

    public static class GUIWindowManager
    {
        private static readonly Dictionary<int, GUIWindow> windows = new Dictionary<int, GUIWindow>();
        private static readonly Stack<int> history = new Stack<int>();

        public static int ActiveWindow { get; private set; } = -1;

        public static GUIWindow GetWindow(int id)
        {
            GUIWindow window;
            return windows.TryGetValue(id, out window) ? window : null;
        }

        public static void Add(ref GUIWindow window)
        {
            windows[window.GetID] = window;
        }

        public static void ActivateWindow(int id)
        {
            if (ActiveWindow != -1) history.Push(ActiveWindow);
            Show(id);
        }

        /// <summary>
        /// With no window left to go back to, no window is active: the host shows its plug-ins.
        /// </summary>
        public static void ShowPreviousWindow()
        {
            Show(history.Count > 0 ? history.Pop() : -1);
        }

        private static void Show(int id)
        {
            GUIWindow old = GetWindow(ActiveWindow);
            ActiveWindow = id;
            if (old != null) old.OnPageDestroy(id);
            GUIWindow window = GetWindow(id);
            if (window != null) window.OnPageLoad();
        }
    }

    public static class GUIGraphicsContext
    {
        public static string Skin { get; set; } = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "skin");
    }
}
