using System;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
	/// <summary>
	/// Модель дня календарного тарифа.
	/// </summary>
	public sealed class SeasonDayModel : IAssignable<SeasonDayModel>, IEquatable<SeasonDayModel>
	{
		#region Construction

		/// <summary>
		/// Создаёт модель дня.
		/// </summary>
		/// <param name="dayKind">Тип дня.</param>
		public SeasonDayModel(DayKind dayKind)
		{
			// Every day always holds exactly SECTOR_COUNT slots, which lets Assign and Equals walk
			// both arrays by index without a length check.
			Times = new SeasonTimeModel[SeasonTimeModel.SECTOR_COUNT];
			for (Int32 i = 0; (i < Times.Length); i++)
			{
				Times[i] = new SeasonTimeModel(i);
			}
			Kind = dayKind;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Получасовые интервалы со значением тарифа.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Time")]
		public SeasonTimeModel[] Times { get; private set; }

		/// <summary>
		/// Тип дня.
		/// </summary>
		[XmlAttribute]
		public DayKind Kind { get; private set; }

		/// <summary>
		/// Название дня.
		/// </summary>
		public String Name
		{
			get { return EnumHelper<DayKind>.FriendlyName(Kind); }
		}

		#endregion

		#region Basic

		/// <summary>
		/// Копирует в данные объекта.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		public void Assign(SeasonDayModel source)
		{
			for (Int32 i = 0; (i < Times.Length); i++)
			{
				// Assign copies tariffs only and keeps Kind; the arrays are paired by position, so
				// source must be a day with the same slot count.
				Times[i].Assign(source.Times[i]);
			} // for
		}

		/// <summary>
		/// Сравнение двух объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Истина - объекты равны, ложь - объекты не равны.</returns>
		public Boolean Equals(SeasonDayModel other)
		{
			if (other == null)
			{
				return false;
			}
			if (Object.Equals(other, this))
			{
				return true;
			}
			if (this.Kind != other.Kind)
			{
				return false;
			}
			for (Int32 i = 0; (i < Times.Length); i++)
			{
				if (!Times[i].Equals(other.Times[i]))
				{
					return false;
				}
			}
			return true;
		}

		#endregion
	}

	/// <summary>
	/// Модель времени и даты последнего сезона годового тарифа.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Сезон в возможно только то, когда для выбранного месяца указанный день:
	/// - существует;
	/// - равен или больше первого дня;
	/// - меньше или равен последнему дню.
	/// </para>
	/// </remarks>
	public sealed class SeasonDaysModel : BaseViewModel, IAssignable<SeasonDaysModel>, IEquatable<SeasonDaysModel>
	{
		#region Construction

		/// <summary>
		/// Создаёт модель времени и даты последнего сезона годового тарифа.
		/// </summary>
		public SeasonDaysModel()
		{
			// One day model per DayKind value, in the order EnumHelper yields them; Assign and
			// Equals pair days by that position.
			Days = EnumHelper<DayKind>.Values.Select(t => new SeasonDayModel(t)).ToArray();
			// Fields are set directly to skip change notifications during construction; Validation
			// then sets IsValid once for 1 January.
			dayEnd = monthEnd = 1;
			Validation();
		}

		#endregion

		#region Validation

		/// <summary>
		/// Проверка введённого значения даты окончания сезона.
		/// </summary>
		private void Validation()
		{
			if (MonthEnd < 1 || MonthEnd > 12)
			{
				IsValid = false;
			}
			else
			{
				// A leap year is used so 29 February counts as a valid season end.
				Int32 daysInMonth = DateTime.DaysInMonth(2000, MonthEnd);
				IsValid = DayEnd > 0 && DayEnd <= daysInMonth;
			} // if
		}

		#endregion

		#region Properties

		/// <summary>
		/// Все дни сезона.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Day")]
		public SeasonDayModel[] Days { get; private set; }

		private Int32 dayEnd;

		/// <summary>
		/// День по завершении года.
		/// </summary>
		[XmlAttribute]
		public Int32 DayEnd
		{
			get { return dayEnd; }
			set
			{
				if (dayEnd == value)
				{
					return;
				}
				dayEnd = value;
				DoPropertyChanged("DayEnd");
				// Both DayEnd and MonthEnd re-run validation, so IsValid follows whichever changes
				// last; an intermediate invalid pair is allowed.
				Validation();
			}
		}

		private Int32 monthEnd;

		/// <summary>
		/// Месяц по завершении года.
		/// </summary>
		[XmlAttribute]
		public Int32 MonthEnd
		{
			get { return monthEnd; }
			set
			{
				if (monthEnd == value)
				{
					return;
				}
				monthEnd = value;
				DoPropertyChanged("MonthEnd");
				Validation();
			}
		}

		private Boolean valid;

		/// <summary>
		/// Это корректная дата окончания сезона.
		/// </summary>
		public Boolean IsValid
		{
			get { return valid; }
			set
			{
				if (valid == value)
				{
					return;
				}
				valid = value;
				DoPropertyChanged("IsValid");
			}
		}

		/// <summary>
		/// Это последний сезон.
		/// </summary>
		public Boolean IsFinal
		{
			// Only 31 December counts as the final season end.
			get { return DayEnd == 31 && MonthEnd == 12; }
		}

		#endregion

		#region Basic

		/// <summary>
		/// Копирует в данные объекта.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		public void Assign(SeasonDaysModel source)
		{
			// Setting DayEnd before MonthEnd can briefly raise IsValid false (e.g. 31 before the
			// month becomes 12); the final state is correct after both.
			DayEnd = source.DayEnd;
			MonthEnd = source.MonthEnd;
			for (Int32 i = 0; (i < Days.Length); i++)
			{
				Days[i].Assign(source.Days[i]);
			} // for
		}

		/// <summary>
		/// Сравнение двух объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Истина - объекты равны, ложь - объекты не равны.</returns>
		public Boolean Equals(SeasonDaysModel other)
		{
			if (other == null)
			{
				return false;
			}
			if (Object.Equals(other, this))
			{
				return true;
			}
			if (this.DayEnd != other.DayEnd)
			{
				return false;
			}
			if (this.MonthEnd != other.MonthEnd)
			{
				return false;
			}
			for (Int32 i = 0; (i < Days.Length); i++)
			{
				if (!Days[i].Equals(other.Days[i]))
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Сравнить.
		/// </summary>
		/// <param name="a">Первое значение.</param>
		/// <param name="b">Второе значение.</param>
		/// <returns>Результат сравнения.</returns>
		public static Int32 Compare(SeasonDaysModel a, SeasonDaysModel b)
		{
			// Orders by month first, then day, so 15 March sorts before 1 April.
			Int32 result = a.MonthEnd.CompareTo(b.MonthEnd);
			if (result != 0)
			{
				return result;
			}
			return a.DayEnd.CompareTo(b.DayEnd);
		}

		#endregion
	}
}
