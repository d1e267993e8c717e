// Stand-in for the MediaPortal host (see README.md): the dialogs that the plug-in fetches from the
// window manager, holding what the plug-in sets; DoModal shows them as text and reads the answer
// that the user types on standard input, where ! cancels.
using System.Collections.Generic;
using System.Linq;
using MediaPortal.GUI.Library;

namespace MediaPortal.Dialogs
{
    public class GUIDialogMenu : GUIWindow
    {
        public GUIDialogMenu()
        {
            GetID = (int)Window.WINDOW_DIALOG_MENU;
        }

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
            Host.Screen.WriteLine(Heading);
            for (int i = 0; i < Items.Count; i++)
                Host.Screen.WriteLine("  {0}. {1}", i + 1, Items[i].Label);
            SelectedLabel = -1;
            string answer;
            int number;
            while ((answer = Host.Ask("Number (! cancels): ")) != "!")
            {
                if (int.TryParse(answer, out number) && number >= 1 && number <= Items.Count)
                {
                    SelectedLabel = number - 1;
                    return;
                }
            }
        }
    }

    public class GUIDialogYesNo : GUIWindow
    {
        public GUIDialogYesNo()
        {
            GetID = (int)Window.WINDOW_DIALOG_YES_NO;
        }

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
            Host.Screen.WriteLine(Heading);
            foreach (var line in Lines.OrderBy(line => line.Key))
                Host.Screen.WriteLine("  " + line.Value);
            string answer;
            do
                answer = Host.Ask("y or n (! cancels): ");
            while (answer != "y" && answer != "n" && answer != "!");
            IsConfirmed = answer == "y";
        }
    }

    public class GUIDialogNotify : GUIWindow
    {
        public GUIDialogNotify()
        {
            GetID = (int)Window.WINDOW_DIALOG_NOTIFY;
        }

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
            Host.Screen.WriteLine("{0} {1}", Heading, Text);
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
        public VirtualKeyboard()
        {
            GetID = (int)Window.WINDOW_VIRTUAL_KEYBOARD;
        }

        public string Text { get; set; }
        public bool IsConfirmed { get; set; }

        public void Reset()
        {
            Text = "";
            IsConfirmed = false;
        }

        public void DoModal(int parentId)
        {
            string answer = Host.Ask(string.Format("Keyboard, now \"{0}\" (type the text, ! cancels): ", Text));
            IsConfirmed = answer != "!";
            if (IsConfirmed)
                Text = answer;
        }
    }
}
