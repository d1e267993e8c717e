// Stand-in for the MediaPortal host (see README.md): a window of the text-mode host, written from
// the plug-in's calls.
namespace MediaPortal.GUI.Library
{
    public class GUIWindow
    {
        /// <summary>
        /// Ids of the host's own dialogs; the plug-in uses 2012 for the menu itself.
        /// </summary>
        public enum Window
        {
            WINDOW_DIALOG_MENU = 2012,
            WINDOW_DIALOG_YES_NO = 2100,
            WINDOW_DIALOG_NOTIFY = 2101,
            WINDOW_VIRTUAL_KEYBOARD = 2102
        }

        private int _id = -1;

        public virtual int GetID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string SkinFile { get; private set; }

        public virtual bool Init()
        {
            return true;
        }

        public bool Load(string skinFile)
        {
            SkinFile = skinFile;
            return System.IO.File.Exists(skinFile);
        }

        public void Restore()
        {
        }

        public void LoadSkin()
        {
            Load(SkinFile);
        }

        protected internal virtual void OnPageLoad()
        {
        }

        protected internal virtual void OnPageDestroy(int new_windowId)
        {
        }

        protected internal virtual void OnShowContextMenu()
        {
        }

        protected internal virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
        }

        public virtual void OnAction(Action action)
        {
        }
    }
}
