/*
 * Shows a device's event journal in a console. The constructor rejects a null model, then builds
 * the view once with an EventJournalViewModel over the model and the event descriptions. Content
 * returns that same view every time.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Wpf.View.Pulsar;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal
{
	/// <summary>
	/// Консоль «Журнал событий» устройства.
	/// </summary>
	public sealed class EventJournalConsole : InteractionConsole
	{
		private readonly EventJournalView view;

		public EventJournalConsole(IInteractionFactory sourceFactory, PulsarDeviceModel model, List<EventModel> events)
			: base(sourceFactory, new IconicHeader("Журнал событий", "Device.Basic.Console.Journal"))
		{
			if (model is null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			view = new EventJournalView()
			{
				DataContext = new EventJournalViewModel(model, events)
			};
		}

		public override object Content => view;
	}
}
