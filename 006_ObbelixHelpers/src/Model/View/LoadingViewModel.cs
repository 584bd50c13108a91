/*
 * Abstract view model that holds a loading state and raises Loading only when the state actually
 * changes.
 */
namespace Obbelix.Helpers.Model.View
{
  public abstract class LoadingViewModel : BaseViewModel
  {
    LoadingState loading;

    protected LoadingViewModel()
    {
    }

    public LoadingState Loading
    {
      get { return loading; }
      set
      {
        if (loading == value)
          return;

        loading = value;
        DoPropertyChanged("Loading");
      }
    }
  }
}
