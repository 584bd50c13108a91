using System;
using System.Xml.Serialization;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
	/// <summary>
	/// Модель получасового интервала графика тарифа.
	/// </summary>
	public sealed class SeasonTimeModel : BaseViewModel, IAssignable<SeasonTimeModel>, IEquatable<SeasonTimeModel>
	{
		#region Constant

		/// <summary>
		/// Количество получасовых интервалов (24 часа * 2).
		/// </summary>
		public const int SECTOR_COUNT = 24 * 2;

		/// <summary>
		/// Надписи на оси времени графика, заданные как константы, чтобы не генерировать каждый раз.
		/// </summary>
		private static readonly String[] TIME_LABELS;

		#endregion

		#region Static

		/// <summary>
		/// Загрузчик перед первым обращением к классу.
		/// </summary>
		static SeasonTimeModel()
		{
			// One extra label so the end of the last slot has a "next" label: 49 entries for 48
			// slots.
			TIME_LABELS = new String[SECTOR_COUNT + 1];
			Int32 lastIndex = TIME_LABELS.Length - 1;
			for (Int32 i = 0; (i < lastIndex); i++)
			{
				// Slot i starts at i/2 hours and (i%2)*30 minutes; e.g. i = 17 gives "08:30".
				TIME_LABELS[i] = String.Format("{0:D2}:{1:D2}", (i / 2), ((i % 2) * 30));
			}
			// The final label reads "00:00", so the last slot runs "23:30" to "00:00" instead of
			// showing "24:00".
			TIME_LABELS[lastIndex] = String.Format("{0:D2}:{1:D2}", 0, 0);
		}

		#endregion

		#region Construction

		/// <summary>
		/// Создаёт модель секции подовых интервалов с тарифами.
		/// </summary>
		/// <param name="index">Индекс.</param>
		public SeasonTimeModel(Int32 index)
		{
			if (index < 0 || index >= SECTOR_COUNT)
				throw new ArgumentOutOfRangeException("index");
			Index = index;
			// 360 degrees over 48 slots is 7.5 each, offset by -180; slot 0 sits at -180, slot 24
			// (noon) at 0, slot 47 at 172.5.
			Angle = (index * 7.5) - 180.0;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Угол.
		/// </summary>
		public Double Angle { get; private set; }

		/// <summary>
		/// Индекс (от 0 до 47).
		/// </summary>
		public Int32 Index { get; private set; }

		/// <summary>
		/// Время.
		/// </summary>
		[XmlAttribute]
		public String Time
		{
			get { return TIME_LABELS[Index]; }
		}

		/// <summary>
		/// Следующее время.
		/// </summary>
		public String TimeNext
		{
			// Safe at Index 47 only because TIME_LABELS has SECTOR_COUNT + 1 entries.
			get { return TIME_LABELS[Index + 1]; }
		}

		#endregion

		#region Members

		private Int32 tariff = 0;

		/// <summary>
		/// Тариф.
		/// </summary>
		[XmlAttribute]
		public Int32 Tariff
		{
			get { return tariff; }
			set
			{
				if (tariff == value)
					return;
				// Only tariffs 0 to 3 are accepted; the equality check comes first, so setting the
				// current value never throws.
				if (value < 0 || value > 3)
					throw new ArgumentOutOfRangeException("value");
				tariff = value;
				DoPropertyChanged("Tariff");
			}
		}

		private Boolean selected = false;

		/// <summary>
		/// Выделен.
		/// </summary>
		public Boolean Selected
		{
			get { return selected; }
			set
			{
				if (selected == value)
					return;
				selected = value;
				DoPropertyChanged("Selected");
			}
		}

		#endregion

		#region Basic

		/// <summary>
		/// Копирует в данные объекта.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		public void Assign(SeasonTimeModel source)
		{
			// Only the tariff is copied; Index and Angle are fixed by the constructor and Selected
			// is view state.
			Tariff = source.Tariff;
		}

		/// <summary>
		/// Сравнение двух объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Истина - объекты равны, ложь - объекты не равны.</returns>
		public Boolean Equals(SeasonTimeModel other)
		{
			if (other == null)
				return false;
			if (Object.Equals(other, this))
				return true;
			// Selected is not compared, so a selection difference does not make two slots unequal.
			if (this.Angle != other.Angle)
				return false;
			if (this.Index != other.Index)
				return false;
			if (this.Tariff != other.Tariff)
				return false;
			return true;
		}

		#endregion
	}
}
