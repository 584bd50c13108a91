/*
 * Returns the first service, in the locator's order, that is a TResultType, or that type's default
 * when none is.
 */
namespace Obbelix.Helpers.Model
{
  public static class ServiceLocatorHelper
  {
    public static TResultType GetService<TServiceType, TResultType>(this IServiceLocator<TServiceType> locator)
      where TResultType : TServiceType
    {
      foreach (var service in locator.Services)
      {
        if (service is TResultType)
          return (TResultType)service;
      }
      return default(TResultType);
    }
  }
}
