/*
 * Console that shows the summary view bound to the model's summaryInfo. On each clock tick,
 * configured with a one-second span, it recomputes the date and time dashboard so the extrapolated
 * device time keeps moving.
 */
using System;
using Obbelix.Devices.Wpf.View.Pulsar;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
	partial class PulsarDeviceModel
	{
		private sealed class SummaryInfoConsole : InteractionConsoleShowClock
		{
			private readonly PulsarDeviceModel model;

			private readonly SummaryInfoView view;

			internal SummaryInfoConsole(IInteractionFactory sourceFactory, PulsarDeviceModel model) : base(
				sourceFactory,
				new IconicHeader(
					"Общая информация",
					"Device.Basic.Console.Info"))
			{
				if (model is null)
				{
					throw new ArgumentNullException(nameof(model));
				}

				this.model = model;
				view = new SummaryInfoView()
				{
					DataContext = model.summaryInfo
				};
			}
			public override object Content => view;

			public override void OnClockStart(Action<TimeSpan> config)
			{
				base.OnClockStart(config);
				// Sets the one-second span after the base configuration.
				config(new TimeSpan(0,0,1));
			}

			public override void OnClockTick()
			{
				base.OnClockTick();
				// Uses only stored values, so ticks never contact the device.
				model.RefreshDateTimeDashboard();
			}
		}

	}
}
