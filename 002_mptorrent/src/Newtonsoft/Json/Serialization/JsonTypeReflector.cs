using System;

namespace Newtonsoft.Json.Serialization
{
	/// <summary>
	///     Datastructure for holding the delegate used for implementing create methods.
	/// </summary>
	public delegate object ObjectConstructor<T>(params object[] args);

	/// <summary>
	///     Holds metadata related for attribute. (<see cref="T:Newtonsoft.Json.Serialization.JsonObjectAttribute" />, <see cref="T:Newtonsoft.Json.Serialization.JsonArrayAttribute" />)
	/// </summary>
	internal interface IMetadataTypeAttribute
	{
		/// <summary>
		///     Gets the type of the metadata class.
		/// </summary>
		/// <value>The type of the metadata class.</value>
		Type MetadataClassType { get; }
	}
}
