/*
 * Typed get and set over a storage, using the typed key object itself as the dictionary key. That
 * object must therefore also be a TKey, or the cast throws.
 */
namespace Obbelix.Helpers.Model
{
  public static class TypeValueStorageHelper
  {
    #region Generic low-level indexers with IBaseSetting

    public static void Set<TKey, TValue>(this ITypeValueStorage<TKey> storage, ITypeValue<TValue> type, TValue value)
    {
      storage[(TKey)type] = value;
    }

    public static TValue Get<TKey, TValue>(this ITypeValueStorage<TKey> storage, ITypeValue<TValue> type)
    {
      return (TValue)storage[(TKey)type];
    }
    #endregion
  }
}
