using System.Drawing;
using System.Windows.Forms;

namespace vbAccelerator.Components.Controls {
	/// <summary>
	/// Structure to handle a combo box item.
	/// </summary>
	public interface IIconComboItem {
        #region "Properties"

		IIconComboBox Owner { set; get; }
		/// <summary>
		/// Index into the ImageList passed to DrawItem and MeasureItem, not an image itself.
		/// </summary>
		int Icon { get; set; }

	    #endregion

	    #region "Methods"

		/// <summary>
		/// Draws an items
		/// </summary>
		/// <param name="graphics">The Graphics surface to draw on</param>
		/// <param name="imageList">Image list holding the item icons</param>
		/// <param name="bounds">Bounding rectangle of the item</param>
		/// <param name="defaultFont">Font to draw text in</param>
        /// <param name="selected">This item is selected</param>
        /// <param name="rightToLeft">The text is displayed from right to left.</param>
        /// <param name="inList">Is the drawing from a visible list?</param>
		void DrawItem(Graphics graphics, ImageList imageList, Rectangle bounds, Font defaultFont, bool selected, bool rightToLeft, bool inList);

		/// <summary>
		/// Returns the size the item needs within the given width, using the same list and font as
		/// drawing.
		/// </summary>
		Size MeasureItem(Graphics graphics, ImageList imageList, Font defaultFont, int width);

		/// <summary>
		/// Declared with new so the item's display text is part of the interface.
		/// </summary>
		new string ToString();

	    #endregion
	}
}
