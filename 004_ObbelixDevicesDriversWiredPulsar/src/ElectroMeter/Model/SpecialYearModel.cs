using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
	/// <summary>
	/// Модель дня особых дней.
	/// </summary>
	public sealed class SpecialDayModel : BaseViewModel<SpecialMonthModel>
	{
		#region Construction

		/// <summary>
		/// Создаёт модель дня особых дней.
		/// </summary>
		/// <param name="parent">Прародитель.</param>
		/// <param name="number">Номер в месяце.</param>
		public SpecialDayModel(SpecialMonthModel parent, Int32 number)
			: base(parent)
		{
			// Days are numbered from 1 to 31; the month array index is Number - 1.
			if (number < 1 || number > 31)
				throw new ArgumentOutOfRangeException("number");
			Number = number;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Отрисовка строки таблицы.
		/// </summary>
		private void DisplayColorChanged()
		{
			DoPropertyChanged("DisplayColor");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Номер.
		/// </summary>
		public Int32 Number { get; private set; }

		/// <summary>
		/// Цвет дня для таблицы.
		/// </summary>
		public Int32 DisplayColor
		{
			get
			{
				if (Kind.HasValue)
				{
					// A set kind shows its own enum value (0 to 3); otherwise -2 marks a weekend
					// and -1 a plain day, so the ranges never overlap.
					return (Int32) Kind.Value;
				}
				return Holiday ? -2 : -1;
			}
		}

		private DayKind? kind;

		/// <summary>
		/// Тариф дня.
		/// </summary>
		public DayKind? Kind
		{
			get { return kind; }
			set
			{
				if (kind == value)
				{
					return;
				}
				// At most 32 special days: a new kind is ignored silently once the year already
				// has 32, but changing or clearing an existing one is always allowed.
				if (!kind.HasValue && Parent.Parent.UsedDays.Count >= 32)
				{
					return;
				}
				kind = value;
				DisplayColorChanged();
				// The year is told to redraw its used-day list on every kind change, including
				// clearing.
				Parent.Parent.UsedDaysChanged();
			}
		}

		private Boolean holiday;

		/// <summary>
		/// Это выходной.
		/// </summary>
		public Boolean Holiday
		{
			get { return holiday; }
			set
			{
				if (holiday == value)
				{
					return;
				}
				holiday = value;
				DisplayColorChanged();
			}
		}

		#endregion
	}

	/// <summary>
	/// Модель месяца особых дней.
	/// </summary>
	public sealed class SpecialMonthModel : BaseViewModel<SpecialYearModel>
	{
		#region Construction

		/// <summary>
		/// Создаёт модель месяца особых дней.
		/// </summary>
		/// <param name="parent">Прародитель.</param>
		/// <param name="kind">Тип месяца.</param>
		public SpecialMonthModel(SpecialYearModel parent, MonthKind kind)
			: base(parent)
		{
			Kind = kind;
			MonthName = kind.GetFriendlyName().UpperFirstChar();
			// The day count comes from the month kind, not a given year, so the Days array length
			// is fixed regardless of HolidayYear.
			Days = new SpecialDayModel[kind.GetDayCount()];
			for (Int32 i = 0; (i < Days.Length); i++)
			{
				Days[i] = new SpecialDayModel(this, i + 1);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Имя месяца.
		/// </summary>
		public String MonthName { get; private set; }

		/// <summary>
		/// Дни месяца.
		/// </summary>
		public SpecialDayModel[] Days { get; private set; }

		/// <summary>
		/// Тип месяца.
		/// </summary>
		public MonthKind Kind { get; private set; }

		#endregion
	}

	/// <summary>
	/// Модель года особых дней.
	/// </summary>
	public sealed class SpecialYearModel : BaseViewModel, IAssignable<SpecialYearModel>, IEquatable<SpecialYearModel>, IXmlStorageObject
	{
		#region Construction

		/// <summary>
		/// Создаёт модель года особых дней.
		/// </summary>
		public SpecialYearModel()
		{
			MonthKind[] months = EnumHelper<MonthKind>.Values;
			Months = new SpecialMonthModel[months.Length];
			for (Int32 i = 0; (i < months.Length); i++)
			{
				Months[i] = new SpecialMonthModel(this, months[i]);
			}
			// Setting the year here fills the weekend flags for the current year at construction.
			HolidayYear = DateTime.Now.Year.ToString();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Месяца одого года.
		/// </summary>
		public SpecialMonthModel[] Months { get; private set; }

		private String holidayYear;

		/// <summary>
		/// Год для определения выходных дней.
		/// </summary>
		public String HolidayYear
		{
			get { return holidayYear; }
			set
			{
				// Null and surrounding spaces are normalised so " 2024" and "2024" count as the
				// same year.
				value = value ?? String.Empty;
				value = value.Trim();
				if (holidayYear == value)
					return;
				holidayYear = value;
				DoPropertyChanged("HolidayYear");
				Int32 year;
				// An unparsable or out-of-range year clears every weekend flag instead of
				// throwing.
				if (!Int32.TryParse(value, out year) || year <= 0 || year > 2099)
				{
					// Считать все выходные как не выходные...
					foreach (var month in Months)
					{
						foreach (var day in month.Days)
						{
							day.Holiday = false;
						}
					}
				}
				else
				{
					// Найти выходные в заданном году...
					for (Int32 monthIndex = 0; (monthIndex < Months.Length); monthIndex++)
					{
						var month = Months[monthIndex];
						// Month index i is taken as calendar month i + 1, so Months must be in
						// January to December order.
						Int32 daysCount = DateTime.DaysInMonth(year, monthIndex + 1);
						for (Int32 day = 0; (day < daysCount); day++)
						{
							DayOfWeek dayOfWeek = new DateTime(year, monthIndex + 1, day + 1).DayOfWeek;
							// Only Saturday and Sunday are flagged; special holidays come from
							// Kind, not from this flag.
							month.Days[day].Holiday = (dayOfWeek == DayOfWeek.Sunday || dayOfWeek == DayOfWeek.Saturday);
						}
					}
				}
			}
		}

		/// <summary>
		/// Особые дни года.
		/// </summary>
		public IList<SpecialDayModel> UsedDays
		{
			// A fresh list is built on every read, in month then day order; each access rescans
			// the whole year.
			get { return Months.SelectMany(m => m.Days).Where(d => d.Kind.HasValue).ToList(); }
		}

		#endregion

		#region Clear

		/// <summary>
		/// Очистить.
		/// </summary>
		public void Clear()
		{
			// Iterating a snapshot list, so clearing kinds inside the loop does not disturb the
			// enumeration.
			foreach (var day in UsedDays)
			{
				day.Kind = null;
			}
		}

		#endregion

		#region Basic

		/// <summary>
		/// Копирует в данные объекта.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		public void Assign(SpecialYearModel source)
		{
			// Clearing first keeps the 32-day limit from blocking days copied from the source.
			Clear();
			foreach (var sourceDay in source.UsedDays)
			{
				// Month kind values are taken as 1-based, so the month sits at index value - 1.
				var month = Months[(Int32) sourceDay.Parent.Kind - 1];
				month.Days[sourceDay.Number - 1].Kind = sourceDay.Kind;
			} // foreach
			// The year is copied last; it only recomputes weekend flags and does not touch kinds.
			HolidayYear = source.HolidayYear;
		}

		/// <summary>
		/// Сравнение двух объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Истина - объекты равны, ложь - объекты не равны.</returns>
		public Boolean Equals(SpecialYearModel other)
		{
			if (other == null)
				return false;
			if (Object.Equals(other, this))
				return true;
			// Years are compared as trimmed strings, so "2024" and "02024" differ.
			if (HolidayYear != other.HolidayYear)
				return false;
			var usedDaysA = UsedDays.ToArray();
			var usedDaysB = other.UsedDays.ToArray();
			if (usedDaysA.Length != usedDaysB.Length)
				return false;
			for (Int32 i = 0; (i < usedDaysA.Length); i++)
			{
				SpecialDayModel dayA = usedDaysA[i];
				SpecialDayModel dayB = usedDaysB[i];
				// Kinds and dates are compared by position.
				if (dayA.Kind != dayB.Kind || dayA.Number != dayB.Number || dayA.Parent.Kind != dayB.Parent.Kind)
					return false;
			}
			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Нужно перерисовать.
		/// </summary>
		public void UsedDaysChanged()
		{
			DoPropertyChanged("UsedDays");
		}

		#endregion

		#region IXmlStorageObject Members

		private const String ELEMENT_DAY = "Day";

		private const String ATTRIBUTE_MONTH = "Month";
		private const String ATTRIBUTE_DAY = "Value";
		private const String ATTRIBUTE_KIND = "Kind";

		/// <summary>
		/// Загружает данные объекта из XML-элемента.
		/// </summary>
		/// <param name="element">XML-элемент.</param>
		void IXmlStorageObject.LoadFromXmlElementNotify(XmlElement element)
		{
			// Existing special days are dropped first; a load therefore replaces, not merges.
			Clear();
			foreach (XmlElement dayElement in element.GetChildElements(ELEMENT_DAY))
			{
				var attribute = dayElement.FindChildAttribute(ATTRIBUTE_MONTH);
				if (attribute == null)
					continue;
				String attributeValue = attribute.InnerText ?? String.Empty;
				MonthKind monthKind;
				// Any Day element with a missing or unparsable month, day or kind is skipped
				// without error.
				if (!Enum.TryParse(attributeValue, out monthKind))
					continue;
				var month = Months[(Int32) monthKind - 1];
				attribute = dayElement.FindChildAttribute(ATTRIBUTE_DAY);
				if (attribute == null)
					continue;
				attributeValue = attribute.InnerText ?? String.Empty;
				Int32 day;
				if (!Int32.TryParse(attributeValue, out day))
					continue;
				// Stored day numbers are 1-based; a day past the month's length is skipped.
				day--;
				if (day < 0 || day >= month.Days.Length)
					continue;
				var dayModel = month.Days[day];
				attribute = dayElement.FindChildAttribute(ATTRIBUTE_KIND);
				if (attribute == null)
					continue;
				attributeValue = attribute.InnerText ?? String.Empty;
				DayKind dayKind;
				// Kind assignment still obeys the 32-day limit, so extra days in the file are
				// dropped.
				if (Enum.TryParse(attributeValue, out dayKind))
					dayModel.Kind = dayKind;
			}
		}

		/// <summary>
		/// Сохраняет данные объекта в XML-элемент.
		/// </summary>
		/// <param name="element">XML-элемент.</param>
		void IXmlStorageObject.SaveToXmlElementNotify(XmlElement element)
		{
			foreach (var day in UsedDays)
			{
				var dayElement = element.CreateChildElement(ELEMENT_DAY);
				dayElement.CreateChildAttribute(ATTRIBUTE_DAY).InnerText = day.Number.ToString();
				dayElement.CreateChildAttribute(ATTRIBUTE_MONTH).InnerText = day.Parent.Kind.ToString();
				// Kind is written by enum name, matching the Enum.TryParse used when loading.
				dayElement.CreateChildAttribute(ATTRIBUTE_KIND).InnerText = day.Kind.ToString();
			} // foreach
		}

		#endregion
	}
}
