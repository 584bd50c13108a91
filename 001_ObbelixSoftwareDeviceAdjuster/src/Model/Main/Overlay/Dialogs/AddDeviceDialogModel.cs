using System;
using System.Windows.Input;
using Obbelix.Devices.Wpf.Data;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.Interactions;
namespace Obbelix.Software.DeviceAdjuster.Model.Main.Overlay.Dialogs
{
	internal sealed class AddDeviceDialogModel : OverlayDialogModel
	{

		/// <summary>
		/// Speciefies "add mode".
		/// </summary>
		public enum AddMode
		{

			/// <summary>
			/// Add single device.
			/// </summary>
			Single,

			/// <summary>
			/// Add limit of devices.
			/// </summary>
			Limit,

			/// <summary>
			/// Add pairs of devices.
			/// </summary>
			Pairs
		}


		private AddMode mode;
		private int count;

		private uint single = 1;

		private uint limitFrom = 1;
		private uint limitTo = 10;

		private AddressPairs pairs;


		/// <summary>
		/// Gets/sets add mode.
		/// </summary>
		public AddMode Mode
		{
			get { return mode; }
			set
			{
				if (mode == value) { return; }

				mode = value;
				DoPropertyChanged("Mode");
				DoFieldsChanged();
				// Pairs can be chosen only in Pairs mode, so that command must be re-evaluated
				// whenever the mode changes.
				RelayCommandHelper.DoCanExecuteChanged(PairsSelectCommand);
			}
		}


		/// <summary>
		/// Gets count of items to add.
		/// </summary>
		public int Count { get { return count; } private set { if (count == value) { return; } count = value; DoPropertyChanged("Count"); } }


		/// <summary>
		/// Gets/sets single device count.
		/// </summary>
		public uint Single
		{
			get { return single; }
			set
			{
				if (single == value) { return; }

				single = value;
				DoPropertyChanged("Single");
				DoFieldsChanged();
			}
		}
		/// <summary>
		/// Gets/sets limit start.
		/// </summary>
		public uint LimitFrom
		{
			get { return limitFrom; }
			set
			{
				if (limitFrom == value) { return; }

				limitFrom = value;
				DoPropertyChanged("LimitFrom");
				DoFieldsChanged();
			}
		}
		/// <summary>
		/// Gets/sets limit end.
		/// </summary>
		public uint LimitTo
		{
			get { return limitTo; }
			set
			{
				if (limitTo == value) { return; }

				limitTo = value;
				DoPropertyChanged("LimitTo");
				DoFieldsChanged();
			}
		}


		/// <summary>
		/// Gets/sets current addres pairs.
		/// </summary>
		public AddressPairs Pairs
		{
			get { return pairs; }
			set
			{
				// Pairs is never null; AddressPairs.Empty stands for "none loaded".
				if (value == null) { throw new ArgumentNullException("value"); }

				if (pairs == value) { return; }

				pairs = value;
				DoPropertyChanged("Pairs");
				DoFieldsChanged();
			}
		}


		/// <summary>
		/// Gets pairs select command.
		/// </summary>
		public ICommand PairsSelectCommand { get; private set; }



		/// <summary>
		/// Initializes a new instance of <see cref="AddDeviceDialogModel"/> class.
		/// </summary>
		/// <param name="overlay"></param>
		public AddDeviceDialogModel(OverlayModel overlay)
			: base(overlay)
		{
			Action cmdSelectPairs = () =>
			{
				var pairs = AddressPairs.FromTextFile();
				// A null result (nothing selected) keeps the current pairs.
				if (pairs != null) { Pairs = pairs; }
			};
			PairsSelectCommand = new RelayCommand(cmdSelectPairs, () => Mode == AddMode.Pairs);

			// The field is set directly so the constructor raises no change notifications.
			pairs = AddressPairs.Empty;
		}


		private bool IsSingleValid { get { return Single != 0; } }
		/// <summary>
		/// The range is inclusive and 0 is not allowed, e.g. 1..10 is valid while 0..5 and 7..3 are
		/// not.
		/// </summary>
		private bool IsLimitValid { get { return LimitFrom != 0 && LimitFrom <= LimitTo; } }


		protected override bool IsFieldsValid
		{
			get
			{
				if (!base.IsFieldsValid) { return false; }

				switch (Mode)
				{
					case AddMode.Single: if (!IsSingleValid) { return false; } break;
					case AddMode.Limit: if (!IsLimitValid) { return false; } break;
					// Pairs mode needs at least one pair.
					case AddMode.Pairs: return Pairs.Count > 0;
				}

				return true;
			}
		}

		protected override void DoFieldsChanged()
		{
			switch (Mode)
			{
				case AddMode.Single: { Count = IsSingleValid ? 1 : 0; } break;
				case AddMode.Limit:
					{
						// Count is the inclusive size, e.g. From 3, To 7 gives 7 - 3 + 1 = 5.
						// Beyond int range, the cast gives a wrong count.
						if (!IsLimitValid) { Count = 0; }
						else { Count = (int)(LimitTo - LimitFrom) + 1; }
					} break;
				case AddMode.Pairs: { Count = Pairs.Count; } break;
			}

			// Count is updated first so Ok is re-evaluated with the current values.
			base.DoFieldsChanged();
		}

	}

}
