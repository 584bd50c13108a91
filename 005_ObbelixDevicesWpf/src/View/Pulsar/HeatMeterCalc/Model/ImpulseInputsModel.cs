/*
 * A three-state selection node over three impulse input channels, numbered 1 to 3, which it
 * creates with itself as their parent. Selection works in both directions as it does in each
 * channel. Setting IsSelected cascades down and notifies the parent, and a change in a channel
 * rolls up through NotifyChildChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class ImpulseInputsModel : BaseViewModel, ICopyTo<ImpulseInputsModel>, ISelectableParent, ISelectable
	{
		public ImpulseInputsModel(INormalizeService<double, RealValueFormat> realNormalizeService, INormalizeService<ulong, UnsignedValueFormat> unsignedNormalizeService, ISelectableParent parent = null)
		{
			Parent = parent;
			ImpulseInputChannels = new List<ImpulseInputChanelModel>(3);

			for (int i = 0; i < 3; i++)
			{
				ImpulseInputChannels.Add(new ImpulseInputChanelModel(i + 1, realNormalizeService, unsignedNormalizeService, this));
			}

			// The field starts as null, so this assignment runs the setter and pushes false to
			// every channel.
			IsSelected = false;
		}

		public List<ImpulseInputChanelModel> ImpulseInputChannels { get; }

		public ISelectableParent Parent { get; }

		private bool? isSelected;

		public bool? IsSelected
		{
			get => isSelected;
			set
			{
				if (isSelected == value) return;

				isSelected = value;

				foreach (var model in ImpulseInputChannels)
				{
					model.IsSelected = value;
				}

				Parent?.NotifyChildChanged();

				DoPropertyChanged();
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

		public void CopyTo(ImpulseInputsModel target)
		{
			// Channels are copied by index, so the target needs at least as many as the source;
			// every instance is built with three.
			for (int i = 0; i < ImpulseInputChannels.Count; i++)
			{
				ImpulseInputChannels[i].CopyTo(target.ImpulseInputChannels[i]);
			}
		}

		private bool? CalculateState()
		{
			var items = ImpulseInputChannels.Cast<ISelectable>();

			var total = items.Count();
			var selectedCount = items.Count(x => x.IsSelected == true);
			var unSelectedCount = items.Count(x => x.IsSelected == false);

			// With all three channels false the result is false; one true and two false gives
			// null.
			if (selectedCount == total) return true;
			if (unSelectedCount == total) return false;

			return null;
		}
	}
}
