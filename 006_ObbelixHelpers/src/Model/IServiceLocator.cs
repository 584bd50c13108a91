/*
 * Exposes services as a sequence, and the out variance lets it be assigned to locators of base
 * types.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
	public interface IServiceLocator<out TServiceType>
	{
		IEnumerable<TServiceType> Services { get; }
	}
}
