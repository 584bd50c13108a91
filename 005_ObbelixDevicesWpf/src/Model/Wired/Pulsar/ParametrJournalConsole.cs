/*
 * Console that shows a Pulsar device's parameter journal: it binds a new view to the model's
 * journal view model, creating that view model the first time the console opens.
 */
using System;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
	partial class PulsarDeviceModel
	{
		private sealed class ParametrJournalConsole : InteractionConsole
		{
			private readonly ParametrJournalView view;

			internal ParametrJournalConsole(IInteractionFactory sourceFactory, PulsarDeviceModel model) : base(
				sourceFactory,
				new IconicHeader(
					"Журнал параметров",
					"Device.Basic.Console.Journal"))
			{
				// The check sits here because the base constructor gets only the factory and a
				// fixed header and never uses the model.
				if (model is null)
				{
					throw new ArgumentNullException(nameof(model));
				}

				// Прочитанный журнал остаётся у модели и показывается при повторном открытии консоли
				model.ParametrJournalViewModel ??= new ParametrJournalViewModel(model);
				view = new ParametrJournalView()
				{
					DataContext = model.ParametrJournalViewModel
				};
			}

			public override object Content => view;
		}
	}
}
