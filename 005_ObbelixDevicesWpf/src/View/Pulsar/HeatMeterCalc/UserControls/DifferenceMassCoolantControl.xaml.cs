/*
 * The text of the sign element decides whether this control shows at all and whether the sign
 * itself shows. sign_TargetUpdated compares sign.Text with the friendly names of SignSummand.None
 * and SignSummand.Excess. IsNotUse and HidePlus switch those two checks on. The constructor reruns
 * the handler whenever HidePlus changes, so the view follows that property without waiting for a
 * binding update.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obbelix.Helpers;
using static Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.UserControls
{
    /// <summary>
    /// Interaction logic for DifferenceMassCoolantControl.xaml
    /// </summary>
    public partial class DifferenceMassCoolantControl : UserControl
    {
        public static readonly DependencyProperty HidePlusProperty =
            DependencyProperty.Register(nameof(HidePlus), typeof(bool), typeof(DifferenceMassCoolantControl), new PropertyMetadata(false));

        public bool HidePlus
        {
            get { return (bool)GetValue(HidePlusProperty); }
            set { SetValue(HidePlusProperty, value); }
        }

        /// <summary>
        /// This defaults to true, so unless it is changed a None sign collapses the whole control.
        /// </summary>
        public static readonly DependencyProperty IsNotUseProperty =
            DependencyProperty.Register(nameof(IsNotUse), typeof(bool), typeof(DifferenceMassCoolantControl), new PropertyMetadata(true));

        public bool IsNotUse
        {
            get { return (bool)GetValue(IsNotUseProperty); }
            set { SetValue(IsNotUseProperty, value); }
        }

        /// <summary>
        /// Registers a separate Foreground on this type as a SolidColorBrush, black by default; in
        /// C# code it hides the inherited Control.Foreground.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(nameof(Foreground), typeof(System.Windows.Media.SolidColorBrush), typeof(DifferenceMassCoolantControl), new PropertyMetadata(System.Windows.Media.Brushes.Black));

        public System.Windows.Media.SolidColorBrush Foreground
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public DifferenceMassCoolantControl()
        {
            InitializeComponent();
            DependencyPropertyDescriptor
                .FromProperty(HidePlusProperty, typeof(DifferenceMassCoolantControl))
               .AddValueChanged(this, (sender, args) =>
               {
                   // Null is passed for the event args because the handler reads only sign.Text
                   // and the two properties.
                   sign_TargetUpdated(sender, null);
               });
        }
        private void sign_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (IsNotUse && EnumHelper.FriendlyName(SignSummand.None) == sign.Text)
            {
                // Collapsed frees the control's layout space, so the items around it close up.
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
            }

            if (HidePlus && EnumHelper.FriendlyName(SignSummand.Excess) == sign.Text)
            {
                // Hidden keeps the sign's space, so the text after it does not shift when a plus
                // is hidden.
                sign.Visibility = Visibility.Hidden;
            }
            else
            {
                sign.Visibility = Visibility.Visible;
            }
        }
    }
}
