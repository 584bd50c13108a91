namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Copies the state of source into this object.
	/// </summary>
	public interface IAssignable<in T>
	{
		void Assign(T source);
	}
}
