using System;
using System.Xml.Serialization;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	/// <summary>
	/// Base for typed values that are entered as text, normalised into TValue, and shown as
	/// formatted text.
	/// </summary>
	public abstract class ValueModelBase<TValue, TFormat> : SelectableViewModel, ICopyTo<ValueModelBase<TValue, TFormat>>
		where TFormat : NumericValueFormat
	{
		private readonly INormalizeService<TValue, TFormat> normalizeService;
		private TValue value;

		/// <summary>
		/// Получает отформатированное для просмотра пользовтелем представления значение.
		/// </summary>
		/// <returns>Отформатированное для просмотра пользовтелем представление значения.</returns>
		protected abstract string GetFormattedValue();

		/// <summary>
		/// Получает формат, используемый для нормализации введённого пользователем значения.
		/// </summary>
		/// <returns>Формат, используемый для нормализации введённого пользователем значения.</returns>
		protected abstract TFormat GetNormalizationFormat();

		protected ValueModelBase(INormalizeService<TValue, TFormat> normalizeService, ISelectableParent parent = null)
			: base(parent)
		{
			// A null service is rejected here because the Value setter calls it without a check.
			this.normalizeService = normalizeService ?? throw new ArgumentNullException(nameof(normalizeService));
		}

		/// <summary>
		/// Получает введённое пользователем значение в текстовом представлении и выполняет попытку его нормализации.
		/// </summary>
		[XmlAttribute]
		public string Value
		{
			get => GetFormattedValue();
			set
			{
				// The format is read on every set, so a subclass can change the range or
				// precision, for example by unit.
				var format = GetNormalizationFormat();

				// The success result is ignored, so the stored value is whatever the service
				// writes out, even when parsing fails.
				normalizeService.TryNormalize(value, format, out var v);
				this.value = v;

				DoPropertyChanged();
			}
		}

		/// <summary>
		/// Gives subclasses the raw value without normalisation and without a change notification.
		/// </summary>
		protected TValue ValueInternal
		{
			get => value;
			set => this.value = value;
		}

		public virtual void CopyTo(ValueModelBase<TValue, TFormat> target)
		{
			if (target == null) throw new ArgumentNullException(nameof(target));

			// Copies the formatted text, which is normalised again using the target's own format.
			target.Value = Value;
		}
	}
}
