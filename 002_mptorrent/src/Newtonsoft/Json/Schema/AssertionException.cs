namespace Newtonsoft.Json.Schema
{
	/// <summary>
	///     Specifies undefined schema Id handling options for the <see cref="T:Newtonsoft.Json.Schema.JsonSchemaResolver" />.
	/// </summary>
	public enum UndefinedSchemaIdHandling
	{
		/// <summary>
		///     Do not infer a schema Id.
		/// </summary>
		None,
		/// <summary>
		///     Use the .NET type name as the schema Id.
		/// </summary>
		UseTypeName,
		/// <summary>
		///     Use the assembly qualified .NET type name as the schema Id.
		/// </summary>
		UseAssemblyQualifiedName
	}

	/// <summary>
	///     Represents the callback method that will handle JSON schema validation events and the <see cref="T:Newtonsoft.Json.Schema.ValidationEventArgs" />.
	/// </summary>
	///
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="T:Newtonsoft.Json.Schema.ValidationEventArgs" /> instance containing the validation event data.</param>
	public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
