using System.Drawing;

namespace vbAccelerator.Components.Controls {
	/// <summary>
	/// Interface which customises a marginbar's display and behaviour
	/// </summary>
	public interface ITextBoxMarginCustomisePainter {
		/// <summary>
		/// Width of margin
		/// </summary>
		/// <returns>The width</returns>
		int GetMarginWidth();

		/// <summary>
		/// Draw TextBoxMargin
		/// </summary>
		/// <param name="gfx">Graphics object</param>
		/// <param name="rcDraw">Area of margin to draw</param>
        /// <param name="rightToLeft">The margin is to be display on the right hand side.</param>
		void Draw(Graphics gfx, Rectangle rcDraw, bool rightToLeft);
	}
}
