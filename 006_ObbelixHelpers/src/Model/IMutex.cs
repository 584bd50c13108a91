/*
 * Declares a lock contract that exposes Acquire and Release operations.
 */
namespace Obbelix.Helpers.Model
{
	public interface IMutex
	{
		void Acquire();
		void Release();
	}
}
