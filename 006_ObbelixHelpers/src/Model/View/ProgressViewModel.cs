/*
 * Progress bar model that keeps Progress between 0 and Maximum and reports changes both through
 * PropertyChanged and through its own events.
 */
using System;

namespace Obbelix.Helpers.Model.View
{
  public sealed class ProgressViewModel : BaseViewModel, IProgressBar
  {
    int maximum;
    int progress;

    public event Action MaximumChanged;
    public event Action<bool> ProgressChanged;

    public int Maximum
    {
      get { return maximum; }
      set
      {
        value = Math.Max(value, 0);
        if (maximum == value)
          return;

        maximum = value;
        // Lowering the maximum clamps progress first, so the Progress notification comes before
        // the Maximum one.
        if (Progress > value)
          Progress = value;

        DoPropertyChanged("Maximum");

        var handler = MaximumChanged;
        if (handler != null)
          handler();
      }
    }

    public int Progress
    {
      get { return progress; }
      set
      {
        value = Math.Max(value, 0);
        value = Math.Min(value, Maximum);
        if (progress == value)
          return;

        // True only for an increase of exactly one: 3 to 4 is a step, while 3 to 5 or 4 to 3 is
        // not.
        var isStep = value - progress == 1;
        progress = value;
        DoPropertyChanged("Progress");

        var handler = ProgressChanged;
        if (handler != null)
          handler(isStep);
      }
    }
  }
}
