/*
 * Picks the first class in a caller-supplied set whose FunctionCodeAttribute value equals a
 * requested function code, calling FunctionCodeAttribute.Get for each candidate.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Protocols.Adapters {
	/// <summary>
	/// Help methods for FunctionCodeAttribute instances.
	/// </summary>
	/// <seealso cref="FunctionCodeAttribute"/>
	public static class FunctionCodeHelper {


		/// <summary>
		/// Prepares a class type with given function code.
		/// </summary>
		/// <param name="types">Enumeration of possible types.</param>
		/// <param name="function">Required function code.</param>
		/// <returns>Type of adapter class or null, in case of error.</returns>
		/// <exception cref="ArgumentNullException">Types is null.</exception>
		public static Type ResolveTypeByFunction(IEnumerable<Type> types, int function) {
			// Types are tested in enumeration order and the first match wins, so if two classes
			// share a code the earlier one is returned.
			foreach (Type type in types) {
				// Every type is passed to Get without filtering, so whatever Get does for a class
				// without the attribute also happens here.
				if (FunctionCodeAttribute.Get(type) == function) {
					return type;
				}
			}

			// Null means no candidate carried the requested code, which includes an empty
			// enumeration.
			return null;
		}


	}
}
