/*
 * Base for overlay dialogs that run a caller's submit action: Show stores the action and opens the
 * dialog, OK hides it and runs the action once, and subclasses report validity through
 * IsFieldsValid and call DoFieldsChanged so OK's enabled state is refreshed.
 */
using Obbelix.Helpers.Commands;
using System;
using System.Windows.Input;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model.View;
namespace Obbelix.Software.DeviceAdjuster.Model.Main.Overlay.Dialogs
{
	internal abstract class OverlayDialogModel : OverlayContentModel
	{

		private Action submitAction;
		private ICommand _ok;


		/// <summary>
		/// Represents ok command.
		/// </summary>
		public ICommand OkCommand { get { return _ok; } private set { _ok = value; } }

		/// <summary>
		/// When overriden and <c>true</c> - allows accept.
		/// </summary>
		protected virtual bool IsFieldsValid { get { return true; } }



		protected OverlayDialogModel(OverlayModel overlay)
			: base(overlay)
		{
			Action cmdOk = () =>
			{
				// The action is taken and cleared before hiding, so a submit that calls Show again
				// keeps its new action.
				var submit = submitAction;
				submitAction = null;

				IsShown = false;

				submit();
			};
			OkCommand = new RelayCommand(cmdOk, () => IsShown && IsFieldsValid);
		}



		/// <summary>
		/// Shows dialog.
		/// </summary>
		/// <param name="submit">Submit action.</param>
		public void Show(Action submit)
		{
			if (submit == null) { throw new ArgumentNullException("submit"); }
			if (IsShown) { throw new InvalidOperationException("dialog is already shown"); }

			submitAction = submit;
			IsShown = true;
		}


		protected sealed override void DoIsShownChanged()
		{
			base.DoIsShownChanged();
			// Each open or close refreshes fields. Setting IsShown to true directly, without Show,
			// throws here after the dialog is already marked shown.
			DoFieldsChanged();
			if (IsShown && submitAction == null) { throw new InvalidOperationException("submit action is not assigned"); }
		}

		/// <summary>
		/// When overriden, called after fields value changed.
		/// </summary>
		protected virtual void DoFieldsChanged()
		{
			RelayCommandHelper.DoCanExecuteChanged(OkCommand);
		}
	}

}
