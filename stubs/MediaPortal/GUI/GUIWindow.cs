// Stand-in for the MediaPortal host (see README.md): a window of the text-mode host, written from
// the plug-in's calls, with the controls that it reads from its skin file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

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

        /// <summary>
        /// The skin's controls, in the skin's order.
        /// </summary>
        public List<GUIControl> Controls { get; } = new List<GUIControl>();

        public virtual bool Init()
        {
            return true;
        }

        /// <summary>
        /// Reads the skin: one control element a control, with its type (button, list, or else a
        /// label), id and label. Then each field marked SkinControlAttribute gets the control of
        /// its id and type, or null.
        /// </summary>
        public bool Load(string skinFile)
        {
            SkinFile = skinFile;
            string path = skinFile.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
                return false;

            Controls.Clear();
            foreach (XElement element in XDocument.Load(path).Root.Elements("control"))
            {
                string type = (string)element.Attribute("type");
                GUIControl control = type == "button" ? new GUIButtonControl() : type == "list" ? new GUIListControl() : new GUIControl();
                control.Id = (int?)element.Attribute("id") ?? 0;
                control.Label = (string)element.Attribute("label") ?? "";
                Controls.Add(control);
            }

            for (Type type = GetType(); type != typeof(GUIWindow); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = (SkinControlAttribute)Attribute.GetCustomAttribute(field, typeof(SkinControlAttribute));
                    if (attribute != null)
                        field.SetValue(this, Controls.FirstOrDefault(control => control.Id == attribute.ID && field.FieldType.IsInstanceOfType(control)));
                }
            }
            return true;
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
