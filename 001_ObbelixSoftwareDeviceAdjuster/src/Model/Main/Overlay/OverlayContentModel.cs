using System;
using System.Windows.Input;
using Obbelix.Helpers.Model.Interactions;
namespace Obbelix.Software.DeviceAdjuster.Model.Main.Overlay
{
	/// <summary>
	/// Represents an overlay content model.
	/// </summary>
	internal abstract class OverlayContentModel : Helpers.Model.View.BaseViewModel<OverlayModel>
	{

		private bool isShown;
		private ICommand _close;



		/// <summary>
		/// Gets/sets a value indicating whether tool is visible.
		/// </summary>
		public bool IsShown
		{
			get { return isShown; }
			set
			{
				// Setting the same value is a no-op, so Parent.Shown is called only on real
				// transitions.
				if (isShown == value) { return; }

				isShown = value;
				DoPropertyChanged("IsShown");
				DoIsShownChanged();
			}
		}


		/// <summary>
		/// Gets close command.
		/// </summary>
		public ICommand CloseCommand { get { return _close; } private set { _close = value; } }



		/// <summary>
		/// Initializes a new instance of <see cref="OverlayContentModel"/> class.
		/// </summary>
		/// <param name="overlay">Overlay instance.</param>
		protected OverlayContentModel(OverlayModel overlay)
			: base(overlay)
		{
			// Hiding the whole overlay closes every content, so at most a content-level IsShown
			// can stay stale.
			Action cmdClose = () => { IsShown = false; };
			Parent.Hidden += cmdClose;
			CloseCommand = new Helpers.Commands.RelayCommand(cmdClose, () => IsShown);
		}



		/// <summary>
		/// When overriden, called after <see cref="IsShown"/> property value changed.
		/// </summary>
		protected virtual void DoIsShownChanged()
		{
			// The overlay is told about every show and hide, and Close is re-evaluated because its
			// enabled state depends on IsShown.
			Parent.Shown(IsShown);
			Helpers.Commands.RelayCommandHelper.DoCanExecuteChanged(CloseCommand);
		}



		/// <summary>
		/// Gets window model.
		/// </summary>
		protected WindowModel Window { get { return Parent.Parent; } }
	}

}
