/*
 * Edits a date and time through five selectors, each a list of value and text items with a current
 * value. A selector change raises Value on this model, and a Year or Month change also resizes the
 * Day list to that month's length. Value reads the selectors and floors the result by ArchiveType,
 * and ArchiveType also decides which selectors are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obbelix.Helpers.Model.View
{
  public sealed class ArchiveDateViewModel : BaseViewModel
  {
    #region Nested Types

    public sealed class SelectorViewModel : BaseViewModel<ArchiveDateViewModel>
    {
      bool isEnabled = true;
      /// <summary>
      /// Starts at 1 so that Month and Year already form a valid month when the first days-in-month
      /// computation runs.
      /// </summary>
      int currentValue = 1;

      internal SelectorViewModel(ArchiveDateViewModel parent)
        : base(parent)
      {
        Items = new ObservableCollection<KeyValuePair<int, string>>();
      }

      internal void AddItem(int value, string text)
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException("value");

        if (string.IsNullOrEmpty(text))
          throw new ArgumentNullException("text");

        Items.Add(new KeyValuePair<int, string>(value, text));
      }

      public int Value
      {
        get { return currentValue; }
        set
        {
          // Negative values are ignored without error, and an unchanged value raises nothing.
          if (value < 0)
            return;

          if (currentValue == value)
            return;

          currentValue = value;
          DoPropertyChanged("Value");
          Parent.DoSelectorChanged(this);
        }
      }

      public IList<KeyValuePair<int, string>> Items { get; private set; }

      public bool IsEnabled
      {
        get { return isEnabled; }
        set
        {
          if (isEnabled == value)
            return;

          isEnabled = value;
          DoPropertyChanged("IsEnabled");
        }
      }
    }

    #endregion

    ArchiveType archiveType;
    bool isDateTimeChanging;

    public ArchiveDateViewModel()
    {
      // The Day list starts empty and is filled when Value sets Year and Month below.
      Day = new SelectorViewModel(this);

      Month = new SelectorViewModel(this);
      foreach (MonthKind month in EnumHelper<MonthKind>.Values)
        Month.AddItem((int)month, StringHelper.UpperFirstChar(MonthKindExtension.GetFriendlyName(month)));

      Year = new SelectorViewModel(this);
      for (int year = 2000; year < DateTime.Now.Year + 10; year++)
        Year.AddItem(year, year.ToString("D2"));

      Hour = new SelectorViewModel(this);
      for (int hour = 0; hour < 24; hour++)
        Hour.AddItem(hour, hour.ToString("D2"));

      Minute = new SelectorViewModel(this);
      for (int minute = 0; minute < 60; minute++)
        Minute.AddItem(minute, minute.ToString("D2"));

      Value = DateTime.Now;
    }

    void DoSelectorChanged(SelectorViewModel sender)
    {
      DoValueChanged();

      if (sender != Year && sender != Month)
        return;

      // Month.Value must be 1 to 12 here, or DaysInMonth throws. Example: moving to February 2024
      // with Day at 31 trims the list to 29 items and clamps Day to 29.
      var daysInMonth = DateTime.DaysInMonth(Year.Value, Month.Value);
      while (Day.Items.Count < daysInMonth)
      {
        var day = Day.Items.Count + 1;
        Day.AddItem(day, day.ToString());
      }
      while (Day.Items.Count > daysInMonth)
        Day.Items.RemoveAt(Day.Items.Count - 1);

      if (Day.Value > daysInMonth)
        Day.Value = daysInMonth;
    }

    void DoValueChanged()
    {
      // While the Value setter assigns all selectors, single notifications are suppressed, and the
      // setter raises one at the end.
      if (isDateTimeChanging)
        return;

      DoPropertyChanged("Value");
    }

    public SelectorViewModel Day { get; private set; }
    public SelectorViewModel Month { get; private set; }
    public SelectorViewModel Year { get; private set; }
    public SelectorViewModel Hour { get; private set; }
    public SelectorViewModel Minute { get; private set; }

    public ArchiveType ArchiveType
    {
      get { return archiveType; }
      set
      {
        if (archiveType == value)
          return;

        archiveType = value;
        DoPropertyChanged("ArchiveType");
        // Value is floored by ArchiveType, so changing the type can change Value too.
        DoValueChanged();

        var group = ArchiveTypeHelper.GetGroup(archiveType);
        Minute.IsEnabled = group <= ArchiveGroup.Minute;
        Hour.IsEnabled = group <= ArchiveGroup.Hour;
        Day.IsEnabled = group <= ArchiveGroup.Day;
        Month.IsEnabled = group <= ArchiveGroup.Month;
        Year.IsEnabled = group <= ArchiveGroup.Year;
      }
    }

    public DateTime Value
    {
      get
      {
        // Seconds are always zero.
        var dateTime = new DateTime(Year.Value, Month.Value, Day.Value, Hour.Value, Minute.Value, 0);
        return ArchiveTypeHelper.Floor(ArchiveType, dateTime);
      }
      set
      {
        if (Value == value)
          return;

        isDateTimeChanging = true;
        try
        {
          // Year and Month are set before Day, so the Day list and its clamp already match the
          // target month when Day is assigned.
          Year.Value = value.Year;
          Month.Value = value.Month;
          Day.Value = value.Day;
          Hour.Value = value.Hour;
          Minute.Value = value.Minute;
        }
        finally
        {
          isDateTimeChanging = false;
          DoValueChanged();
        }
      }
    }
  }
}
