/*
 * A WPF control for a fan with no look of its own. Its on state and fill brush are dependency
 * properties, so they can be bound, styled and animated. Its visuals come from a style keyed to
 * this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.CustomControl
{
	public class FanCustomControl : Control
	{
		public static readonly DependencyProperty IsTurnedOnProperty =
			DependencyProperty.Register(nameof(IsTurnedOn), typeof(bool), typeof(FanCustomControl),
				new PropertyMetadata(default(bool)));

		public bool IsTurnedOn
		{
			get { return (bool)GetValue(IsTurnedOnProperty); }
			set { SetValue(IsTurnedOnProperty, value); }
		}

		public static readonly DependencyProperty FanBackgroundProperty =
			DependencyProperty.Register(nameof(FanBackground), typeof(SolidColorBrush), typeof(FanCustomControl),
				new PropertyMetadata(Brushes.Black));

		public SolidColorBrush FanBackground
		{
			get { return (SolidColorBrush)GetValue(FanBackgroundProperty); }
			set { SetValue(FanBackgroundProperty, value); }
		}

		static FanCustomControl()
		{
			// Without this override the control keeps the base Control style key and never picks
			// up the style written for FanCustomControl.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FanCustomControl), new FrameworkPropertyMetadata(typeof(FanCustomControl)));
		}
	}
}
