/*
 * Builds a toolbox entry that shows a tariff schedule panel in an interaction console. The base
 * class joins a fixed caption with a suffix for its header and wraps the panel in a nested
 * console. Each concrete subclass passes its own suffix and a newly created view whose DataContext
 * is a new matching model. The console owns that view and disposes it when it is disposed itself.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using DlmsPanel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.DLMS;
using LegacyPanel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter.Tools
{
	public abstract class ElectroMeterTariffScheduleTool : VisualTool
	{
		/// <summary>
		/// The header text is Caption, a space, then the suffix: the caption followed by " Пульсар"
		/// for the legacy tool. A null content throws from the console constructor, after the base
		/// constructor has already run.
		/// </summary>
		protected internal ElectroMeterTariffScheduleTool(string suffix, IDisposable content)
			: base(new IconicHeader(string.Join(" ", Caption, suffix), IconKey))
		{
			console = new InteractionConsoleImpl(content);
		}


		/// <summary>
		/// Yields exactly one factory, so this tool offers a single interaction.
		/// </summary>
		protected sealed override IEnumerable<IInteractionFactory> InteractionFactories
		{
			get
			{
				yield return console.SourceFactory;
			}
		}

		private readonly InteractionConsoleImpl console;

		private const string Caption = "Тарифное расписание";

		private const string IconKey = "Device.Pulsar.Electro.Console.Schedule";

		private sealed class InteractionConsoleImpl : IInteractionConsole
		{
			public InteractionConsoleImpl(IDisposable content)
			{
				if (content == null)
					throw new ArgumentNullException("content");

				this.content = content;
				this.Header = new IconicHeader(Caption, IconKey);
				// The factory ignores its context and returns this same console, so every
				// interaction created from the tool shares one panel instance.
				SourceFactory = InteractionFactory.Default(
					context => this, InteractionInfo<InteractionConsoleImpl, ElectroMeterTariffScheduleTool>.Single);
			}


			/// <summary>
			/// Disposal is forwarded to the wrapped view, while attach and detach do nothing.
			/// </summary>
			void IDisposable.Dispose()
			{
				content.Dispose();
			}

			void IInteractionConsole.OnAttached()
			{
			}

			void IInteractionConsole.OnDetached()
			{
			}

			public IIconicHeader Header { get; }

			public object Content
			{
				get
				{
					return content;
				}
			}

			public IInteractionFactory SourceFactory { get; }

			private readonly IDisposable content;
		}
	}

	public sealed class ElectroMeterTariffScheduleToolLegacy : ElectroMeterTariffScheduleTool
	{
		public ElectroMeterTariffScheduleToolLegacy()
			: base("Пульсар", new LegacyPanel.TariffPanelView { DataContext = new LegacyPanel.TariffPanelModel() })
		{
		}
	}


	public sealed class ElectroMeterTariffScheduleToolDlms : ElectroMeterTariffScheduleTool
	{
		public ElectroMeterTariffScheduleToolDlms()
			: base("СПОДЭС", new DlmsPanel.TariffPanelView { DataContext = new DlmsPanel.TariffPanelModel() })
		{
		}
	}

}
