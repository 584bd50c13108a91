/*
 * Backs the settings overlay. OpenCommand shows it and is enabled only while it is hidden, and
 * DoIsShownChanged refreshes that command after each show or hide. Behavior holds options that
 * other code reads, such as whether newly added devices are identified.
 */
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Overlay
{
    internal sealed class SettingsModel : OverlayContentModel
    {
        public SettingsModel(OverlayModel overlay) : base(overlay)
        {
            OpenCommand = new RelayCommand(() => IsShown = true, () => !IsShown);
            Behavior = new BehaviorModel();
        }

        protected override void DoIsShownChanged()
        {
            base.DoIsShownChanged();
            // Without this refresh, a bound open button would stay disabled after the overlay
            // closes, because the command's enabled state depends on IsShown.
            RelayCommandHelper.DoCanExecuteChanged(OpenCommand);
        }

        public ICommand OpenCommand { get; private set; }
        public BehaviorModel Behavior { get; private set; }
        public ConnectionModel Connection { get { return Window.Parent.Connection; } }

        #region Submodels

        public sealed class BehaviorModel : BaseViewModel
        {
            /// <summary>
            /// Defaults to true, so devices added to the tree are identified unless the user turns
            /// this off.
            /// </summary>
            private bool isIdentifyDeviceOnAdd = true;

            public bool IsIdentifyDeviceOnAdd
            {
                get { return isIdentifyDeviceOnAdd; }
                set
                {
                    if (isIdentifyDeviceOnAdd == value) return;
                    isIdentifyDeviceOnAdd = value;
                    DoPropertyChanged("IsIdentifyDeviceOnAdd");
                }
            }
        }

        #endregion
    }
}
