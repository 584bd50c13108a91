using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
	/// <summary>
	/// Модель блока тарифного расписания.
	/// </summary>
	public sealed class TariffBlockModel : BaseViewModel, IAssignable<TariffBlockModel>, IEquatable<TariffBlockModel>
	{
		#region Construction

		/// <summary>
		/// Создаёт блок тарифного расписания.
		/// </summary>
		/// <param name="kind">Тип блока.</param>
		public TariffBlockModel(TariffBlockKind kind)
		{
			Kind = kind;
			SpecialYear = new SpecialYearModel();
			Seasons = new ObservableCollection<SeasonDaysModel>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Особые дни.
		/// </summary>
		[XmlElement("SpecialDays")]
		public SpecialYearModel SpecialYear { get; private set; }

		/// <summary>
		/// Сезонный тариф.
		/// </summary>
		[XmlElement]
		[XmlArrayItem("Season")]
		public IList<SeasonDaysModel> Seasons { get; private set; }
		
		/// <summary>
		/// Тип блока.
		/// </summary>
		public TariffBlockKind Kind { get; private set; }

		/// <summary>
		/// Название блока.
		/// </summary>
		public String Name
		{
			get { return EnumHelper<TariffBlockKind>.FriendlyName(Kind); }
		}

		#endregion

		#region Clear

		/// <summary>
		/// Очистить всё.
		/// </summary>
		public void Clear()
		{
			SpecialYear.Clear();
			Seasons.Clear();
		}

		#endregion

		#region Basic

		/// <summary>
		/// Копирует в данные объекта.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		public void Assign(TariffBlockModel source)
		{
			// Seasons are rebuilt as new objects rather than shared, so later edits to the source
			// do not affect this block.
			SpecialYear.Assign(source.SpecialYear);
			Seasons.Clear();
			foreach (var model in source.Seasons)
			{
				var newModel = new SeasonDaysModel();
				newModel.Assign(model);
				Seasons.Add(newModel);
			} // foreach
		}

		/// <summary>
		/// Сравнение двух объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Истина - объекты равны, ложь - объекты не равны.</returns>
		public Boolean Equals(TariffBlockModel other)
		{
			if (other == null)
			{
				return false;
			}
			if (Object.Equals(other, this))
			{
				return true;
			}
			// Seasons are compared in their current order, so the same seasons in another order
			// compare unequal until sorted.
			if (Kind != other.Kind)
			{
				return false;
			}
			if (!SpecialYear.Equals(other.SpecialYear))
			{
				return false;
			}
			if (Seasons.Count != other.Seasons.Count)
			{
				return false;
			}
			for (Int32 i = 0; (i < Seasons.Count); i++)
			{
				if (!Seasons[i].Equals(other.Seasons[i]))
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Отсортировать сезоны.
		/// </summary>
		public void SortSeasons()
		{
			SortHelper.Sort(Seasons, SeasonDaysModel.Compare);
		}

		/// <summary>
		/// Форматировать текстовое описание ошибки.
		/// </summary>
		/// <param name="text">Текст.</param>
		/// <returns>Отформатированный текст.</returns>
		public String ErrorFormat(String text)
		{
			if (text == null)
			{
				// A null text passes through as null, keeping "no error" distinct from an empty
				// message.
				return null;
			}
			return String.Format("[Блок {0}]: {1}{2}", Name, text, Environment.NewLine);
		}

		/// <summary>
		/// Проверка блока на ошибки.
		/// </summary>
		/// <returns>Текст ошибки или null - ошибок нет.</returns>
		public String Validation()
		{
			String result = null;
			// Sorting is a side effect of validation; it must come first so the last season can be
			// checked for 31 December and error numbers follow date order.
			SortSeasons();
			Int32 seasonCount = Seasons.Count;
			// Checks run in order and stop at the first problem; only one message is returned per
			// block.
			if (seasonCount <= 0)
			{
				result = "Должен быть минимум 1 сезон";
			}
			else if (seasonCount > 12)
			{
				result = "Допустимо максимум 12 сезонов";
			}
			else if (!Seasons[seasonCount - 1].IsFinal)
			{
				result = "Дата последнего сезона не соответствует 31 декабря";
			}
			else
			{
				// The outer loop stops once a message is found; the inner break only ends the
				// duplicate scan for this season.
				for (Int32 seasonA = 0; (seasonA < seasonCount && result == null); seasonA++)
				{
					SeasonDaysModel modelA = Seasons[seasonA];
					if (!modelA.IsValid)
					{
						result = String.Format(
							"Не верно введна дата {0} сезона ({1:D2}:{2:D2})",
							seasonA + 1,
							modelA.DayEnd,
							modelA.MonthEnd);
					} // if invalid
					else
					{
						for (Int32 seasonB = seasonA + 1; (seasonB < seasonCount); seasonB++)
						{
							SeasonDaysModel modelB = Seasons[seasonB];
							if (modelA.DayEnd == modelB.DayEnd && modelA.MonthEnd == modelB.MonthEnd)
							{
								result = String.Format(
									"Обнаружен дубликат даты {0} сезона ({1:D2}:{2:D2}) с сезоном {3}",
									seasonA + 1,
									modelA.DayEnd,
									modelA.MonthEnd,
									seasonB + 1);
								break;
							} // if
						} // for
					} // if
				} // for
			} // if
			return ErrorFormat(result);
		}

		#endregion
	}
}
