/*
 * A selection node over six volume weight impulse models, numbered 1 to 6 and created with this
 * sensor as their parent. Setting IsSelected cascades to all six and notifies the parent. A change
 * in an impulse rolls up through NotifyChildChanged, which recalculates the state and passes it on
 * only when it actually changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class VolumeSensorModel : BaseViewModel, ICopyTo<VolumeSensorModel>, ISelectableParent, ISelectable
	{
		public VolumeSensorModel(INormalizeService<double, RealValueFormat> normalizeService, ISelectableParent parent)
		{
			Parent = parent;
			VolumeWeightImpulses = new List<VolumeWeightImpulseModel>(6);

			for (int i = 0; i < 6; i++)
			{
				VolumeWeightImpulses.Add(new VolumeWeightImpulseModel(i + 1, normalizeService, this));
			}
		}

		public ISelectableParent Parent { get; }

		public List<VolumeWeightImpulseModel> VolumeWeightImpulses { get; }

		/// <summary>
		/// The constructor never assigns this field, so a new sensor reads null until a selection
		/// is made.
		/// </summary>
		private bool? isSelected;

		public bool? IsSelected
		{
			get => isSelected;
			set
			{
				if (isSelected == value) return;

				isSelected = value;

				foreach (var model in VolumeWeightImpulses)
				{
					model.IsSelected = value;
				}

				Parent?.NotifyChildChanged();

				DoPropertyChanged();
			}
		}

		public void CopyTo(VolumeSensorModel target)
		{
			// Impulses are copied by index; every instance is built with six.
			for (int i = 0; i < VolumeWeightImpulses.Count; i++)
			{
				VolumeWeightImpulses[i].CopyTo(target.VolumeWeightImpulses[i]);
			}
		}

		public void NotifyChildChanged()
		{
			var newState = CalculateState();

			if (isSelected != newState)
			{
				isSelected = newState;
				DoPropertyChanged(nameof(IsSelected));
				Parent?.NotifyChildChanged();
			}
		}

		private bool? CalculateState()
		{
			var items = VolumeWeightImpulses.Cast<ISelectable>();

			var total = items.Count();
			var selectedCount = items.Count(x => x.IsSelected == true);
			var unSelectedCount = items.Count(x => x.IsSelected == false);

			// With four of the six impulses checked and two unchecked the result is null; with all
			// six unchecked it is false.
			if (selectedCount == total) return true;
			if (unSelectedCount == total) return false;

			return null;
		}
	}
}
