namespace Newtonsoft.Json.Utilities
{
	/// <summary>
	///     Represents a method that constructs an object.
	/// </summary>
	/// <typeparam name="T">The object type to create.</typeparam>
	internal delegate T Creator<T>();
}
