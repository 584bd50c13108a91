/*
 * Dictionary whose indexer returns null for a missing key instead of throwing, and adds or
 * replaces on set. The base indexer still applies when the object is accessed as a Dictionary.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
  public class TypeValueStorage<TKey> : Dictionary<TKey, object>, ITypeValueStorage<TKey>
  {
    #region Dictionary<TKey,object> members

    public new object this[TKey index]
    {
      get
      {
        object result;
        if (!TryGetValue(index, out result))
          result = null;
        return result;
      }
      set
      {
        if (ContainsKey(index))
          base[index] = value;
        else
          Add(index, value);
      }
    }
    #endregion
  }
}
