/*
 * A three-state selection node for one impulse input channel, which holds its weight, time and
 * mode models. Setting IsSelected pushes the state down to all three and then tells the parent.
 * When a child changes, NotifyChildChanged recomputes the state from the three children. Only if
 * the result differs does it raise the change and pass the notification upward.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class ImpulseInputChanelModel : BaseViewModel, ICopyTo<ImpulseInputChanelModel>, ISelectableParent, ISelectable
	{
		public ImpulseInputChanelModel(int channelNumber, INormalizeService<double, RealValueFormat> realNormalizeService, INormalizeService<ulong, UnsignedValueFormat> unsignedNormalizeService, ISelectableParent parent = null)
		{
			ChannelNumber = channelNumber;
			Parent = parent;
			Weight = ValueModelFactory.CreateWeight(realNormalizeService, this);
			Time = ValueModelFactory.CreateTime(unsignedNormalizeService, this);
			Mode = ValueModelFactory.CreateMode(this);
		}

		public SimpleValueModelBase<double, RealValueFormat> Weight { get; }

		public SimpleValueModelBase<ulong, UnsignedValueFormat> Time { get; }

		public EnumValueModel<HeatMeterCalcDriver.PulseInputMode> Mode { get; }

		private bool? isSelected;

		public int ChannelNumber { get; }

		public ISelectableParent Parent { get; }

		public bool? IsSelected
		{
			get => isSelected;
			set
			{
				// The equality check stops a repeated assignment from cascading to the children
				// and the parent a second time.
				if (isSelected == value) return;

				isSelected = value;

				Weight.IsSelected = value;
				Time.IsSelected = value;
				Mode.IsSelected = value;

				Parent?.NotifyChildChanged();

				DoPropertyChanged();
			}
		}

		public void NotifyChildChanged()
		{
			var newState = CalculateState();

			// The field is assigned rather than the property, so the recomputed state is not
			// pushed back down onto the children.
			if (isSelected != newState)
			{
				isSelected = newState;
				DoPropertyChanged(nameof(IsSelected));
				Parent?.NotifyChildChanged();
			}
		}
		public void CopyTo(ImpulseInputChanelModel target)
		{
			Weight.CopyTo(target.Weight);
			Time.CopyTo(target.Time);
			Mode.CopyTo(target.Mode);
		}

		private bool? CalculateState()
		{
			var items = new List<ISelectable> { Weight, Time, Mode };

			var total = items.Count;
			var selectedCount = items.Count(x => x.IsSelected == true);
			var unSelectedCount = items.Count(x => x.IsSelected == false);

			// For example, with Weight and Time checked and Mode unchecked, neither count equals
			// three, so the result is null, the mixed state.
			if (selectedCount == total) return true;
			if (unSelectedCount == total) return false;

			return null;
		}
	}
}
