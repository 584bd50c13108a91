using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Factory that also holds the factories of the object's children.
	/// </summary>
	public abstract class ObjectFactoryChilds<T> : ObjectFactory<T>
	{
		protected ObjectFactoryChilds()
		{
			Childs = new List<ObjectFactory<T>>();
		}

		public IList<ObjectFactory<T>> Childs { get; private set; }

		/// <summary>
		/// Builds every child factory in order.
		/// </summary>
		protected IEnumerable<T> CreateChilds()
		{
			return Childs.Select(child => child.Build());
		}
	}
}
