/*
 * A leaf selectable model for one numbered volume weight impulse value, stored as a double. It is
 * read and written as text, normalized against a shared three-decimal format whose range is 0 to
 * 99999.999.
 */
using System.Xml.Serialization;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class VolumeWeightImpulseModel : BaseViewModel, ICopyTo<VolumeWeightImpulseModel>, ISelectable
	{
		private readonly INormalizeService<double, RealValueFormat> normalizeService;
		private readonly ISelectableParent parent;

		public VolumeWeightImpulseModel(int number, INormalizeService<double, RealValueFormat> normalizeService, ISelectableParent parent = null)
		{
			Number = number;
			this.normalizeService = normalizeService;
			this.parent = parent;
		}

		[XmlAttribute]
		public string Value
		{
			// The field starts at 0, so a new model shows zero with three decimals; the decimal
			// separator follows the current culture.
			get => value.ToString("F3");
			set
			{
				normalizeService.TryNormalize(value, Format, out var x);
				this.value = x;

				DoPropertyChanged();
			}
		}

		private double value;

		private bool? isSelected;

		public bool? IsSelected
		{
			get => isSelected;
			set
			{
				if (isSelected == value) return;

				isSelected = value;

				parent?.NotifyChildChanged();

				DoPropertyChanged();
			}
		}


		public int Number { get; }

		/// <summary>
		/// The copy goes through text, so the target normalizes the source's three-decimal string
		/// again.
		/// </summary>
		public void CopyTo(VolumeWeightImpulseModel target) => target.Value = Value;

		public static RealValueFormat Format { get; } = new RealValueFormat(
			3,
			new ValueRange
			(
				ValueData.FromReal(0),
				ValueData.FromReal(99999.999),
				null
			));
	}
}
