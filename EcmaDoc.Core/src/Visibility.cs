namespace EcmaDoc.Core
{
	/// <summary>
	/// Describes the visiblity status of an object.
	/// </summary>
	public enum Visibility
	{
		/// <summary>
		/// Specifies the default visibility state as documented in ECMA-262.
		/// </summary>
		Default,

		/// <summary>
		/// Specifies a private declaration not directly addressable through an object's prototype or instance.
		/// </summary>
		/// <remarks>This flag is applied by default and also describes prototype objects.</remarks>
		Private,

		/// <summary>
		/// Specifies a declared object on a prototype object, declared outside a constructor instance function.
		/// </summary>
		Prototype,

		/// <summary>
		/// Specifies a public-access declaration; a member of a global object or instance object.
		/// </summary>
		Public,

		/// <summary>
		/// Specifies an instance-only declaration, which becomes public upon instantiation.
		/// </summary>
		/// <remarks>If not applied indicates a prototype declaration.</remarks>
		Instance,

		/// <summary>
		/// Specifies a static object declaration not available on instances.
		/// </summary>
		/// <remarks>If not applied indicates an instance declaration.</remarks>
		Static
	}
}
