/*
 * Turns an error code into a readable name by looking it up in a dictionary, falling back to a
 * hexadecimal form when the code is not in the table.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Protocols.Helpers {

	/// <summary>
	/// Help methods for error codes.
	/// </summary>
	internal static class ErrorCodeHelper {

		/// <summary>
		/// Gets a friendly name of the error code.
		/// </summary>
		/// <param name="codes">Known codes and their names.</param>
		/// <param name="code">Error code.</param>
		/// <param name="ranks">Number of hexadecimal digits for an unknown code.</param>
		/// <returns>Name of the code or its hexadecimal form.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Ranks is out of range 1..8.</exception>
		public static string ToFriendlyName(IDictionary<int, string> codes, int code, int ranks) {
			// An int has at most eight hex digits, so ranks outside 1 to 8 are refused.
			if (ranks < 1 || ranks > 8) {
				throw new ArgumentOutOfRangeException("ranks");
			}

			string name;

			if (codes.TryGetValue(code, out name)) {
				return name;
			}

			// Unknown codes are padded to ranks digits, so code 0x1F with ranks 4 gives 'UNK
			// 0x001F'; a value with more digits is not cut short.
			return "UNK 0x" + code.ToString("X" + ranks.ToString());
		}

	}
}
