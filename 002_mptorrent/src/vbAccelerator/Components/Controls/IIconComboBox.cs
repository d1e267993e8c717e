namespace vbAccelerator.Components.Controls {
	/// <summary>
	/// The combo box that owns an IIconComboItem.
	/// </summary>
	public interface IIconComboBox {
	}
}
