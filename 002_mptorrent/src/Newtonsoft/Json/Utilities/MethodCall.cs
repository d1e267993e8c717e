namespace Newtonsoft.Json.Utilities
{
	/// <summary>
	///     Represents a method that is called and returns a value.
	/// </summary>
	/// <typeparam name="T">The object type that the method is called on.</typeparam>
	/// <typeparam name="TResult">The type of the returned value.</typeparam>
	/// <param name="target">Object that the method is called on.</param>
	/// <param name="args">A list of arguments for the method call.</param>
	internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
