/*
 * Marks an adapter class with an integer protocol function code and reads that code back from a
 * class type. The value is kept in the inherited value field of GenericIntegerAttribute, so
 * Function and the constructor only route through the base. The static Get lets callers such as
 * FunctionCodeHelper look up a code without fetching the attribute themselves.
 */
using System;


namespace Obbelix.Protocols.Adapters {
	/// <summary>
	/// An attribute of a protocol function code.
	/// </summary>
	/// <remarks>
	/// Some protocol in the structured form (protocol data unit) usually has function code.
	/// It is convenient to bind function codes to corresponding Adapter classes.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class FunctionCodeAttribute : Obbelix.Helpers.GenericIntegerAttribute {

		/// <summary>
		/// Function code.
		/// </summary>
		public int Function { get { return this.value; } }


		/// <summary>
		/// Attribute constructor.
		/// </summary>
		/// <param name="function">Function code.</param>
		public FunctionCodeAttribute(int function): base(function) { }


		/// <summary>
		/// Gets the attribute value by type.
		/// </summary>
		/// <param name="type">Adapter class with attribute.</param>
		/// <returns>Protocol function code.</returns>
		/// <exception cref="ArgumentNullException">Type is null.</exception>
		/// <exception cref="ArgumentException">Attribute unsupported for the given adapter class.</exception>
		public static int Get(Type type) {
			// The lookup is delegated to the base class helper, with FunctionCodeAttribute as the
			// attribute type to read.
			return Obbelix.Helpers.GenericIntegerAttribute.GetInternal<FunctionCodeAttribute>(type);
		}


	}
}
