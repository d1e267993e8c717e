// Stand-in for the MediaPortal host (see README.md): the dialogs that the plug-in fetches from the
// window manager, holding what the plug-in sets and the answer.
using System.Collections.Generic;
using MediaPortal.GUI.Library;

namespace MediaPortal.Dialogs
{
    public class GUIDialogMenu : GUIWindow
    {
        public string Heading { get; private set; }
        public List<GUIListItem> Items { get; } = new List<GUIListItem>();
        public int SelectedLabel { get; set; } = -1;

        public string SelectedLabelText
        {
            get { return SelectedLabel >= 0 && SelectedLabel < Items.Count ? Items[SelectedLabel].Label : ""; }
        }

        public void Reset()
        {
            Heading = "";
            Items.Clear();
            SelectedLabel = -1;
        }

        public void SetHeading(string heading)
        {
            Heading = heading;
        }

        public void Add(string label)
        {
            Items.Add(new GUIListItem(label));
        }

        public void Add(GUIListItem item)
        {
            Items.Add(item);
        }

        public void DoModal(int parentId)
        {
        }
    }

    public class GUIDialogYesNo : GUIWindow
    {
        public string Heading { get; private set; }
        public Dictionary<int, string> Lines { get; } = new Dictionary<int, string>();
        public bool DefaultToYes { get; private set; }
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Heading = "";
            Lines.Clear();
            DefaultToYes = false;
            IsConfirmed = false;
        }

        public void SetHeading(string heading)
        {
            Heading = heading;
        }

        public void SetLine(int line, string text)
        {
            Lines[line] = text;
        }

        public void SetDefaultToYes(bool yes)
        {
            DefaultToYes = yes;
        }

        public void DoModal(int parentId)
        {
        }
    }

    public class GUIDialogNotify : GUIWindow
    {
        public string Heading { get; private set; }
        public string Text { get; private set; }

        public void Reset()
        {
            Heading = "";
            Text = "";
        }

        public void SetHeading(string heading)
        {
            Heading = heading;
        }

        public void SetText(string text)
        {
            Text = text;
        }

        public void DoModal(int parentId)
        {
        }
    }

    /// <summary>
    /// Declared by the plug-in's search window and never shown.
    /// </summary>
    public class GUIDialogProgress : GUIWindow
    {
    }

    public class VirtualKeyboard : GUIWindow
    {
        public string Text { get; set; }
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Text = "";
            IsConfirmed = false;
        }

        public void DoModal(int parentId)
        {
        }
    }
}
