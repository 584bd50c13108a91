/*
 * View model with a required, non-null parent object of the given class type.
 */
using System;

namespace Obbelix.Helpers.Model.View
{
  public class BaseViewModel<T> : BaseViewModel
    where T : class
  {
    public BaseViewModel(T parent)
    {
      if (parent == null)
        throw new ArgumentNullException("parent");

      Parent = parent;
    }

    public T Parent { get; private set; }
  }
}
