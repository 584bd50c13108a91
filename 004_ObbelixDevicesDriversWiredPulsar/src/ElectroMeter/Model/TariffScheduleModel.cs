using System;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
	/// <summary>
	/// Модель тарифного графика.
	/// </summary>
	[XmlRoot("Tariff")]
	public class TariffScheduleModel : BaseViewModel, IAssignable<TariffScheduleModel>, IEquatable<TariffScheduleModel>
	{
		#region Construction

		/// <summary>
		/// Создаёт модель тарифного графика.
		/// </summary>
		public TariffScheduleModel()
		{
			// One block per TariffBlockKind value; Assign and Equals pair blocks by array
			// position.
			Blocks = EnumHelper<TariffBlockKind>.Values.Select(t => new TariffBlockModel(t)).ToArray();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Блоки.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Block")]
		public TariffBlockModel[] Blocks { get; private set; }

		private DateTime? dateNext;

		/// <summary>
		/// Дата и время по расписанию. Это не следующий календарный график!
		/// </summary>
		[XmlElement]
		public DateTime? DateNext
		{
			get { return dateNext; }
			set
			{
				if (dateNext == value)
				{
					return;
				}
				dateNext = value;
				DoPropertyChanged("DateNext");
			}
		}

		#endregion

		#region Clear

		/// <summary>
		/// Очистить все дни, сезоны и блоки.
		/// </summary>
		public void Clear()
		{
			foreach (var block in Blocks)
			{
				block.Clear();
			}
			// DateNext is cleared with the blocks, raising its change notification if it was set.
			DateNext = null;
		}

		#endregion

		#region Basic

		/// <summary>
		/// Копирует в данные объекта.
		/// </summary>
		/// <param name="source">Исходный объект.</param>
		public void Assign(TariffScheduleModel source)
		{
			DateNext = source.DateNext;
			for (Int32 i = 0; (i < Blocks.Length); i++)
			{
				Blocks[i].Assign(source.Blocks[i]);
			} // for
		}

		/// <summary>
		/// Сравнение двух объектов.
		/// </summary>
		/// <param name="other">Другой объект.</param>
		/// <returns>Истина - объекты равны, ложь - объекты не равны.</returns>
		public Boolean Equals(TariffScheduleModel other)
		{
			if (other == null)
			{
				return false;
			}
			if (Object.Equals(other, this))
			{
				return true;
			}
			// Nullable compare: two unset dates are equal, and a set date never equals an unset
			// one.
			if (DateNext != other.DateNext)
			{
				return false;
			}
			for (Int32 i = 0; (i < Blocks.Length); i++)
			{
				if (!Blocks[i].Equals(other.Blocks[i]))
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Проверка графика на ошибки.
		/// </summary>
		/// <returns>Текст ошибки или null - ошибок нет.</returns>
		public String Validation()
		{
			// Messages from each block are concatenated, each ending with a newline from
			// ErrorFormat.
			String result = String.Empty;
			foreach (var block in Blocks)
			{
				String partResult = block.Validation();
				if (partResult != null)
					result += partResult;
			} // foreach
			// No block errors gives null, never an empty string.
			return String.IsNullOrEmpty(result) ? null : result;
		}

		#endregion
	}
}
