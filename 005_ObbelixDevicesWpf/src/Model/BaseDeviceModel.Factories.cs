/*
 * Supplies the parameter consoles a device model offers: a current-values reader, single- and
 * multi-device archive readers and a parameter editor. Each static factory builds a ParamConsole
 * around a panel. The panel's view model gets the parameters shared by all chosen devices,
 * filtered to the matching kind. BaseFactories yields only the factories whose kind appears among
 * the device's own parameters. ParamConsole also drives periodic reading from its clock and
 * disposes its view model with itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Config;
using Obbelix.Devices.Wpf.View.Reader;
using Obbelix.Devices.Wpf.View.Reader.Archives.MultiDevices;
using Obbelix.Devices.Wpf.View.Reader.Archives.SingleDevice;
using Obbelix.Devices.Wpf.View.Reader.Currents;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model
{
	partial class BaseDeviceModel
	{
		#region Консоли параметров

		/// <summary>
		/// Консоль чтения или записи параметров: показывает панель над моделью читателя.
		/// Читатель текущих показаний с отметкой «Периодически» читает на каждом тике часов.
		/// </summary>
		private sealed class ParamConsole : InteractionConsoleShowClock
		{
			/// <summary>
			/// The panel whose DataContext decides the clock behaviour; that DataContext is
			/// disposed with the console.
			/// </summary>
			private readonly UserControl view;

			public ParamConsole(IInteractionFactory sourceFactory, IIconicHeader header, UserControl view) : base(sourceFactory, header)
			{
				this.view = view;
			}

			public override object Content => view;

			public override void OnClockStart(Action<TimeSpan> config)
			{
				base.OnClockStart(config);
				// Only the current-values reader gets a one-second tick; the other panels keep
				// whatever the base configured.
				if (view.DataContext is CurrentsReaderViewModel)
					config(new TimeSpan(0, 0, 1));
			}

			public override void OnClockTick()
			{
				base.OnClockTick();
				// A read still running makes the command unable to execute, so the tick is skipped.
				if (view.DataContext is CurrentsReaderViewModel { IsPeriodReading: true } reader)
					reader.ReadCommand.SafeExecute();
			}

			/// <summary>
			/// The view model is disposed first, when it is disposable, and the base cleans up
			/// after it.
			/// </summary>
			public override void Dispose()
			{
				(view.DataContext as IDisposable)?.Dispose();
				base.Dispose();
			}
		}

		/// <summary>
		/// A parameter counts as a readable or writeable current value only when its value kind is
		/// CurrentValueKind with that flag set; archives are matched by ArchiveValueKind alone.
		/// </summary>
		private static bool IsReadableCurrent(ParamKindInfo kind) => kind.ValueKind is CurrentValueKind current && current.IsReadable;

		private static bool IsWriteableCurrent(ParamKindInfo kind) => kind.ValueKind is CurrentValueKind current && current.IsWriteable;

		private static bool IsArchive(ParamKindInfo kind) => kind.ValueKind is ArchiveValueKind;

		/// <summary>
		/// Параметры указанного вида, общие для всех устройств.
		/// </summary>
		private static IList<ParamKindInfo> CommonParams<T>(IList<T> providers, Func<ParamKindInfo, bool> filter) where T : IParamProvider =>
			ParamProviderHelper.FindSameParams(providers.Cast<IParamProvider>().ToArray()).Where(filter).ToList();

		/// <summary>
		/// Текущие показания выбранных устройств.
		/// </summary>
		private static readonly IInteractionFactory currentsReaderFactory = InteractionFactory.Default(
			context =>
			{
				// The factory field is read inside the lambda only when a console is built, after
				// static initialization, so it is already set when it becomes the console's
				// source.
				IList<IVisualParamProvider> devices = context.Cast<IVisualParamProvider>().ToList();
				return new ParamConsole(
					currentsReaderFactory,
					new IconicHeader("Текущие показания", "Device.Pulsar.Console.Currents"),
					new CurrentsReaderPanel { DataContext = new CurrentsReaderViewModel(CommonParams(devices, IsReadableCurrent), devices) });
			},
			InteractionInfo<ParamConsole, IVisualParamProvider>.Multiple);

		/// <summary>
		/// Архивы одного устройства.
		/// </summary>
		private static readonly IInteractionFactory archivesReaderFactory = InteractionFactory.Default(
			context =>
			{
				// The factory is registered as Single, so the first item is the only selected
				// device, and only its archive parameters are used.
				IVisualParamProvider device = context.Cast<IVisualParamProvider>().First();
				return new ParamConsole(
					archivesReaderFactory,
					new IconicHeader("Архивы", "Device.Pulsar.Console.Archives"),
					new ArchivesSingleReaderPanel { DataContext = new ArchivesSingleDeviceReaderViewModel(CommonParams(new[] { device }, IsArchive), device) });
			},
			InteractionInfo<ParamConsole, IVisualParamProvider>.Single);

		/// <summary>
		/// Архивы выбранных устройств на одну дату.
		/// </summary>
		private static readonly IInteractionFactory archivesMultiReaderFactory = InteractionFactory.Default(
			context =>
			{
				IList<IVisualParamProvider> devices = context.Cast<IVisualParamProvider>().ToList();
				return new ParamConsole(
					archivesMultiReaderFactory,
					new IconicHeader("Архивы устройств", "Device.Pulsar.Console.Archives"),
					new ArchivesMultiReaderPanel { DataContext = new ArchivesMultiDeviceReaderViewModel(CommonParams(devices, IsArchive), devices) });
			},
			InteractionInfo<ParamConsole, IVisualParamProvider>.Multiple);

		/// <summary>
		/// Настройка параметров выбранных устройств.
		/// </summary>
		private static readonly IInteractionFactory currentsConfigFactory = InteractionFactory.Default(
			context =>
			{
				// Editing needs no visual provider, so any IParamProvider qualifies, and only
				// writeable current parameters are offered.
				IParamProvider[] devices = context.Cast<IParamProvider>().ToArray();
				return new ParamConsole(
					currentsConfigFactory,
					new IconicHeader("Настройка параметров", "Device.Pulsar.Console.Config"),
					new CurrentsConfigPanel { DataContext = new CurrentsConfigViewModel(CommonParams(devices, IsWriteableCurrent), devices) });
			},
			InteractionInfo<ParamConsole, IParamProvider>.Multiple);

		/// <summary>
		/// Читатели и настройка, которые предлагает устройство по своим параметрам.
		/// </summary>
		private IEnumerable<IInteractionFactory> BaseFactories
		{
			get
			{
				// ParamSet is materialized once so the three checks don't enumerate it again;
				// because this is an iterator, that happens anew on each enumeration.
				List<ParamKindInfo> paramSet = ParamSet.ToList();
				if (paramSet.Any(IsReadableCurrent))
				{
					yield return currentsReaderFactory;
				}

				if (paramSet.Any(IsArchive))
				{
					// Both archive readers are offered together, and callers receive the factories
					// in this yield order.
					yield return archivesReaderFactory;
					yield return archivesMultiReaderFactory;
				}

				if (paramSet.Any(IsWriteableCurrent))
				{
					yield return currentsConfigFactory;
				}
			}
		}

		#endregion
	}
}
