/*
 * Backs a monthly schedule editor in which days 1 to 28 each carry a selection flag, and an hour
 * and minute set the transfer time. TransferDays packs and unpacks the day flags as a 32-bit mask.
 * Every edit of a day, hour or minute refreshes the text summary in Description.
 */
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;
using System.Linq;
using System;
namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ClientSettings.ScheduleCalendar
{
	internal class ScheduleCalendarViewModel : BaseViewModel
	{
		public ScheduleCalendarViewModel()
		{
			// Days are limited to 28 and numbered 1–28 from their array position.
			BindableDays = new BindableDay[28];

			for (var i = 0; i < BindableDays.Length; i++)
			{
				BindableDays[i] = new BindableDay(this) { Day = i + 1 };
			}

			BindableHours = Enumerable.Range(0, 24).Select(i => (byte)i).ToArray();
			BindableMinutes = Enumerable.Range(0, 60).Select(i => (byte)i).ToArray();
		}
		
		private byte? _transferHour;
		public byte? TransferHour
		{
			get { return _transferHour; }
			set { Set(ref _transferHour, value, "TransferHour", true); UpdateDescription(); }
		}

		private byte? _transferMinute;
		public byte? TransferMinute
		{
			get { return _transferMinute; }
			set { Set(ref _transferMinute, value, "TransferMinute", true); UpdateDescription(); }
		}

		public BindableDay[] BindableDays
		{
			get;
			private set;
		}

		public byte[] BindableHours
		{
			get;
			private set;
		}

		public byte[] BindableMinutes
		{
			get;
			private set;
		}

		/// <summary>
		/// The getter builds the mask from the flags in day order; assigning null leaves the days
		/// unchanged, and only the first 28 parsed flags are applied.
		/// </summary>
		public uint? TransferDays
		{
			get
			{
				return Bitmask.Make32(BindableDays.Select(day => day.IsUsing).ToArray());
			}

			set
			{
				if (value == null)
				{
					return;
				}

				var data = Bitmask.Parse32(value.Value);

				for (var i = 0; i < BindableDays.Length; i++)
				{
					BindableDays[i].IsUsing = data[i];
				}
			}
		}

		/// <summary>
		/// Shows up to the first three selected days, adds ", ..." when there are more, then the
		/// time as two-digit hour and minute. No selected days, or a missing hour or minute, gives
		/// the not-filled text. Example: days 1, 5, 10 and 20 at 8:05 give "1, 5, 10, ... числа в
		/// 08:05".
		/// </summary>
		public string Description
		{
			get
			{
				var enabledDays = BindableDays.Where(day => day.IsUsing).ToArray();

				if (!enabledDays.Any())
				{
					return "Календарь не заполнен";
				}

				if (TransferMinute == null || TransferHour == null)
				{
					return "Календарь не заполнен";
				}

				var result = string.Empty;

				result += string.Format("{0}", enabledDays[0].Day);
				if (enabledDays.Length > 1) result += string.Format(", {0}", enabledDays[1].Day);
				if (enabledDays.Length > 2) result += string.Format(", {0}", enabledDays[2].Day);
				if (enabledDays.Length > 3) result += ", ...";

				result += string.Format(" числа в {0:D2}:{1:D2}", TransferHour, TransferMinute);

				return result;
			}
		}

		public void UpdateDescription()
		{
			DoPropertyChanged("Description");
		}
	}

	internal class BindableDay : BaseViewModel<ScheduleCalendarViewModel>
	{
		private bool isUsing;

		public BindableDay(ScheduleCalendarViewModel parent)
			: base(parent)
		{
		}

		public int Day
		{
			get;
			set;
		}

		public bool IsUsing
		{
			get
			{
				return isUsing;
			}

			set
			{
				Set(ref isUsing, value, "IsUsing", true);
				// Description is refreshed after every assignment, even when the flag did not
				// change.
				Parent.UpdateDescription();
			}
		}
	}
}
