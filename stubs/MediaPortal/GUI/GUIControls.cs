// Stand-in for the MediaPortal host (see README.md): the controls, list rows and skin binding
// attribute that the plug-in's windows use, holding their state plainly, and the skin's id and text
// of each control, which the host shows.
using System;
using System.Collections.Generic;

namespace MediaPortal.GUI.Library
{
    public class GUIControl
    {
        public int Id { get; set; }

        /// <summary>
        /// The skin's text: a button's caption, or a label's text with #properties in it.
        /// </summary>
        public string Label { get; set; }
    }

    public class GUIButtonControl : GUIControl
    {
    }

    public class GUIListControl : GUIControl
    {
        public List<GUIListItem> ListItems { get; } = new List<GUIListItem>();

        public int SelectedListItemIndex { get; set; }

        public int Count
        {
            get { return ListItems.Count; }
        }

        public GUIListItem SelectedListItem
        {
            get { return SelectedListItemIndex >= 0 && SelectedListItemIndex < ListItems.Count ? ListItems[SelectedListItemIndex] : null; }
        }

        public void Add(GUIListItem item)
        {
            ListItems.Add(item);
        }

        public void Clear()
        {
            ListItems.Clear();
            SelectedListItemIndex = 0;
        }
    }

    public class GUIListItem
    {
        public GUIListItem()
        {
        }

        public GUIListItem(string label)
        {
            Label = label;
        }

        public string Label { get; set; }
        public string Label2 { get; set; }
        public string Label3 { get; set; }
        public object AlbumInfoTag { get; set; }
    }

    /// <summary>
    /// Marks a window field that is bound to the skin's control with this id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SkinControlAttribute : Attribute
    {
        public SkinControlAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    public class Action
    {
        public enum ActionType
        {
            ACTION_SELECT_ITEM
        }
    }
}
