/*
 * Describes one modem device type for a WPF application. A static factory node recognizes the
 * device by the product code in its version and reads its serial number and network address
 * through a driver. The model is then built from those collected properties. A static nested class
 * builds the catalogue of channels and parameters once, many of them bound by name to driver
 * properties, and ParamSet exposes it after the base set. The constructor wires an error dashboard
 * and a launch action into the summary; a refresh reads two error bitmasks over a connection and
 * turns each set bit into a named line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;

using Obbelix.Connections;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Modem4G2G
{
	/// <summary>
	/// Instances are built by the factory node in Info from a property storage that identification
	/// has already filled.
	/// </summary>
	[PulsarDeviceSupportPassword, PulsarDeviceSupportDateTime, PulsarDeviceSupportNetAddress]
	public class Modem4G2GModel : PulsarIotDeviceModel, IPulsarSerialResponsible, IVisualParamProvider
	{
		#region Статическое описание устройства

		/// <summary>
		/// Описание свойства устройства, которое содержит его заводской номер
		/// </summary>
		protected static readonly UintPropertyDeviceInfo serialNumberProperty = new UintPropertyDeviceInfo(
			"a876b1da-1909-4fae-bd75-ccd04576fe08",
			(uint)0);

		/// <summary>
		/// Описание узла фабрики описаний подключённых устройств, отвечающий за данное устройство
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
			"6ebf59d2-ccdb-47aa-b857-8f07233a6e2b",
			new PropertyDeviceInfo[]
			{
				serialNumberProperty,
			});

		/// <summary>
		/// Словарь названий битов ошибок
		/// </summary>
		private static readonly Dictionary<byte, string> errorsNames =
			new Dictionary<byte, string>
			{
				{ 0, "сброс" },
				{ 1, "кэш" },
				{ 3, "батарея разряжена" },
				{ 4, "низкочастотный кварцевый резонатор" },
				{ 5, "высокочастотный кварцевый резонатор" },
				{ 6, "радиомодуль" },
				{ 7, "низкий заряд суперконденсатора" },
			};
		#endregion

		#region Реализация фабрики описания устройства
		/// <summary>
		/// Определяет логику фабрики описаний устройств по их свойствам
		/// </summary>
		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			/// <summary>
			/// Инициализировать цепочку вызова для описания устройства данным фабричным методом
			/// </summary>
			/// <param name="id">
			/// Идентификатор, однозначно опознающий тип устройства
			/// </param>
			/// <param name="childs">
			/// Набор свойств, необходимых для идентификации устройства данным фабричным методом или набор свойств 
			/// устройства, по которым он был идентифицирован
			/// </param>
			public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs)
				: base(id, childs)
			{
			}

			/// <summary>
			/// Выполнить фабричный метод создания необходимого описания устройства
			/// </summary>
			/// <param name="storage">
			/// Набор свойств этого устройства для передачи в его описание
			/// </param>
			/// <returns>
			/// Созданное для устройства описание
			/// </returns>
			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
			{
				// Called by the base factory after identification; the constructor reads the
				// serial number from this storage, so that property must already be set there.
				return new Modem4G2GModel(storage);
			}

			#region IIdentifyDeviceInfo implementation
			/// <summary>
			/// Identification runs in stages. It asks for the version property while that property
			/// is not yet in scope, returns null for any other product, and reads the serial number
			/// and address only for a matching product before reporting success with Info.
			/// </summary>
			public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				// The as-cast yields null both when no version is stored and when the stored value
				// is of another type, and both cases lead to the version request below.
				VersionInfo version = propertyScope[VersionProperty] as VersionInfo;

				if (version == null)
					return new PropertyIdentifyDeviceFeedback(VersionProperty);

				// Returning null means this node does not match the device.
				if (version.Product != (uint)Product.Modem4G2G)
					return null;

				// Device exchange happens only after the product check, so devices of other
				// products never receive these driver calls.
				ReadStaticDeviceInformation(context, propertyScope);

				return new SuccessIdentifyDeviceFeedback(Info);
			}

			public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				// Property-level identification is not offered by this node; every call throws.
				throw new NotSupportedException();
			}
			#endregion

			/// <summary>
			/// Выполнить чтение метаданных устройства
			/// </summary>
			/// <param name="context">
			/// Устройство, для которого выполняется чтение метаданных
			/// </param>
			/// <param name="propertyScope">
			/// Словарь свойств для которого выполняется чтение метаданных
			/// </param>
			private static void ReadStaticDeviceInformation(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				// The cast throws InvalidCastException if the context is not a PulsarDeviceModel.
				PulsarDeviceModel device = (PulsarDeviceModel)context;

				Modem4G2GDriver driver = device.CreateDriver<Modem4G2GDriver>();

				// Both reads and both scope writes happen inside the DriverProcessing wrapper; if
				// a read throws, the Set calls after it are not reached.
				device.DriverProcessing(
					() =>
					{
						Log.Message("Чтение заводского номера устройства «{0}»...", LoggerLevel.Debug, device);

						uint status = driver.NetSerialNumber;

						Log.Message("Успешно прочитан заводской номер «{0}»", LoggerLevel.Info, status);

						//если заводской номер не записан, то получим его из адреса
						if (status == 0)
							status = driver.Address;

						// Example: a device whose factory number was never written reports 0, so
						// driver.Address is stored instead, while a nonzero value such as 123456
						// is stored as is.
						propertyScope.Set(serialNumberProperty, status);

						// The network address goes into the scope alongside the serial number, so
						// a successful identification leaves both values for the model.
						propertyScope.Set(AddressProperty, driver.NetAddress);
					});
			}
		}
		#endregion
		#region Ownerships
		/// <summary>
		/// Filled once per process by the static constructor; the lists are shared by every
		/// instance of the model and read by ParamSet.
		/// </summary>
		protected static class Params
		{

			/// <summary>
			/// ParamSet enumerates these lists directly, so anything added to them later appears
			/// for every instance.
			/// </summary>
			public static List<ParamKindInfo> Channels = new List<ParamKindInfo>();
			public static List<ParamKindInfo> Parameters = new List<ParamKindInfo>();

			#region Meta Commons
			public static readonly ParamGroupInfo TimersGroup = new ParamGroupInfo(
				"295fece6-2302-4a5f-b0cd-882d97cc0c66",
				"Счётчики часов");

			#endregion
			#region Meta Parameters

			/// <summary>
			/// Assigned in the static constructor; ExecuteParamTask compares read tasks against it
			/// with Equals to pick out serial-number reads.
			/// </summary>
			public static readonly ParamKindInfo SerialNumberParameter;
			#endregion
			#region Static ctor

			/// <summary>
			/// Order matters here: each AddChilds call takes Parameters.Last(), so it must come
			/// right after the Add whose entry belongs in that group, or the wrong entry is
			/// attached.
			/// </summary>
			static Params()
			{
				#region Meta Channels
				new ParamGroupInfo(
					"7b631240-6ad9-494e-86c4-e66ad8cff1da",
					"Каналы");

				// The only channel: it is tied to a driver channel descriptor rather than to a
				// driver property name, and it goes into both the timers group and the Channels
				// list.
				ChannelParamDataInfo normalOperationDuration = new ChannelParamDataInfo(
					"f82b2e3b-fa86-4a10-be00-5c125f51c763",
					"Время нормальной работы",
					AccountValueGroup.Integral,
					UnsignedValueFormat.Default,
					ValueUnit.Hour,
					new ParamVisualInfo(2),
					Modem4G2GDriver.NormalOperationDurationChannelInfo);
				TimersGroup.AddChilds(normalOperationDuration);
				Channels.Add(new ParamKindInfo(normalOperationDuration, CurrentValueKind.ReadOnly));
				#endregion
				#region Meta Commons
				// Reuses a shared serial-number data description, listed as read-only; reads of it
				// are answered by ExecuteParamTask from the stored value.
				ParamDataInfo serialNumber = SharedSerialNumberData;
				SerialNumberParameter = new ParamKindInfo(serialNumber, CurrentValueKind.ReadOnly);
				Parameters.Add(SerialNumberParameter);
				#endregion
				#region Meta Parameters

				// Driver-property parameters name the Modem4G2GDriver property with nameof, so
				// renaming that property without updating this reference fails to compile.
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"7d36084d-37a7-4777-9ad7-91598ad8698b",
						"Напряжение батареи",
						AccountValueGroup.Instant,
						UnsignedValueFormat.Default,
						ValueUnit.Millivolt,
						new ParamVisualInfo(1.7),
						nameof(Modem4G2GDriver.NetBatteryVoltage)),
					CurrentValueKind.ReadOnly));
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"fdf35256-1943-4a14-9247-73b22b49dfe0",
						"Напряжение суперконденсатора",
						AccountValueGroup.Instant,
						UnsignedValueFormat.Default,
						ValueUnit.Millivolt,
						new ParamVisualInfo(1.7),
						nameof(Modem4G2GDriver.NetSupercapVoltage)),
					CurrentValueKind.ReadOnly));
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"f0df7d56-7246-46ee-8d4b-6ada7fa9fc0e",
						"Общее время работы",
						AccountValueGroup.Integral,
						new UnsignedValueFormat(null, null, "D"),
						ValueUnit.Hour,
						new ParamVisualInfo(1.7),
						nameof(Modem4G2GDriver.NetWorkingDuration)),
					CurrentValueKind.ReadOnly));
				// Parameters.Last() is the entry added by the statement just above, so the total
				// working time joins the timers group.
				TimersGroup.AddChilds(Parameters.Last().Parent);
				// Unlike the total time, this value's format carries a range of 0 to 999999.
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"9572696f-559a-4e58-b094-bffc6b89e06f",
						"Время работы с ошибками",
						AccountValueGroup.Integral,
						new UnsignedValueFormat(
							null,
							new ValueRange(ValueData.FromUnsigned(0), ValueData.FromUnsigned(999999)),
							"D"),
						ValueUnit.Hour,
						new ParamVisualInfo(2),
						nameof(Modem4G2GDriver.NetWorkingDurationWithErrors)),
					CurrentValueKind.ReadOnly));
				TimersGroup.AddChilds(Parameters.Last().Parent);
				// Measured in seconds, while the other timers in this group use hours.
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"94f99951-59eb-4735-a9d7-6d4ea4bfdfc3",
						"Время работы 2G/NBIOT модуля",
						AccountValueGroup.Integral,
						new UnsignedValueFormat(null, null, "D"),
						ValueUnit.Second,
						new ParamVisualInfo(2.5),
						nameof(Modem4G2GDriver.NetGsmWorkingDuration)),
					CurrentValueKind.ReadOnly));
				TimersGroup.AddChilds(Parameters.Last().Parent);



				// The three read-write parameters that follow choose, from the named RoutingBuses
				// values, which bus each interface is routed to.
				ParamGroupInfo routerGroup = new ParamGroupInfo(
						"9c80da92-34d2-47bf-9493-6c5e1b84cc7f",
						"Маршрутизация трафика");

				// Read-write with a config value group; the variant format limits input to the
				// named enum values.
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"75a073b4-26eb-4690-bf19-ca634a2e3b5a",
						"Шина данных RS485",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<RoutingBuses>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetRs485BusNumber)),
					CurrentValueKind.ReadWrite));
				routerGroup.AddChilds(Parameters.Last().Parent);
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"5bbb8337-9970-46e9-992a-bdfabf0b15e7",
						"Шина данных USB",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<RoutingBuses>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetUsbBusNumber)),
					CurrentValueKind.ReadWrite));
				routerGroup.AddChilds(Parameters.Last().Parent);
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"c3d69fe5-4e1b-41e6-82aa-599ea882318e",
						"Шина данных модема",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<RoutingBuses>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetGsmBusNumber)),
					CurrentValueKind.ReadWrite));
				routerGroup.AddChilds(Parameters.Last().Parent);



				// The RS485 line settings that follow each take their allowed choices from the
				// named values of their own enum.
				ParamGroupInfo rs485Group = new ParamGroupInfo(
						"0ddc7929-e928-41cb-87bf-9fac23ca9556",
						"Параметры обмена RS485");

				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"ffa55506-7a9d-45a0-bf5b-d6a9fcea4301",
						"Скорость обмена",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<BaudRates>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetRs485BaudRate)),
					CurrentValueKind.ReadWrite));
				rs485Group.AddChilds(Parameters.Last().Parent);
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"4b9cc0be-93d5-4a89-a152-90908eb20e63",
						"Количество бит данных",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<DataBits>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetRs485DataBits)),
					CurrentValueKind.ReadWrite));
				rs485Group.AddChilds(Parameters.Last().Parent);
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"4033d9d9-7531-4063-85a4-64c72939a0e9",
						"Количество стоп бит",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<StopBits>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetRs485StopBits)),
					CurrentValueKind.ReadWrite));
				rs485Group.AddChilds(Parameters.Last().Parent);
				Parameters.Add(new ParamKindInfo(
					new DriverPropertyParamDataInfo(
						"05d093a2-3377-45c1-8882-cc708ce566b9",
						"Настройка чётности",
						ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<Parities>.DictionaryNamedValues),
						ValueUnit.Empty,
						new ParamVisualInfo(1),
						nameof(Modem4G2GDriver.NetRs485Parity)),
					CurrentValueKind.ReadWrite));
				rs485Group.AddChilds(Parameters.Last().Parent);
				#endregion
			}
			#endregion
		}
		#endregion
		#region Общие свойства устройства
		/// <summary>
		/// Set once in the constructor; it holds either the factory number or, when that was 0, the
		/// driver address.
		/// </summary>
		public uint SerialNumber { get; private set; }
		#endregion
		#region Пользовательское описание

		/// <summary>
		/// Описание информации об ошибках устройства (для рисования на панели)
		/// </summary>
		private readonly DashboardModel errorsInfoDashboard;
		#endregion

		#region Ctors
		/// <summary>
		/// Инициализировать описание устройства указанным набором свойств
		/// </summary>
		/// <param name="storage">
		/// Набор свойств для инициализации описания устройства
		/// </param>
		public Modem4G2GModel(PropertyDeviceInfoStorage storage)
			: base(storage)
		{
			summaryInfo.IconName = "107";
			// Reads the value that ReadStaticDeviceInformation put into the scope during
			// identification.
			SerialNumber = storage.Get(serialNumberProperty);

			#region Dashboards
			errorsInfoDashboard = new DashboardModel()
			{
				Name = "Сведения об ошибках",
			};
			// Item order is relied on: index 0 shows current errors and index 1 shows accumulated
			// ones, both in the display method and in ResetErrors.
			errorsInfoDashboard.Add("Текущие ошибки");
			errorsInfoDashboard.Add("Накопленные ошибки");
			// Refresh and reset are AsyncCommand instances, and each handler calls AsyncFinalize
			// on its own command after its awaited work.
			errorsInfoDashboard.RefreshCommand = new AsyncCommand(RefreshErrorsInfoDashboard);
			ResetErrorsCommand = new AsyncCommand(ResetErrors);
			// The dashboard's reset action uses the same command object stored in
			// ResetErrorsCommand.
			errorsInfoDashboard.Actions.Add(new DashboardCommand("сброс", ResetErrorsCommand, "сбросить накопленные ошибки "));
			summaryInfo.Dashboards.Add(errorsInfoDashboard);
			#endregion
			#region Actions
			// The action calls RunConnection directly, with no connection task around it.
			summaryInfo.Actions.Add(new ActionInfo("Запустить радиомодуль", RunConnection));
			#endregion
		}
		#endregion

		#region IVisualParamProvider

		public override string ParamProviderName => ToString();

		public override ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo(2.2);
		#endregion

		#region BaseDeviceModel/DeviceModel Impelentation

		#region Наглядные имена

		/// <summary>
		/// Получить отображаемое имя для описания этого устройства, зависящее от его типа
		/// </summary>
		public override string FriendlyName =>
			GetFriendlyName(DeviceGroup.GsmModem, Manufacturer.Pulsar);
		#endregion
		#region Иконки

		/// <summary>
		/// Получить имя ключа ресурса для получения иконки устройства размером в строчку
		/// </summary>
		public override string SmallIconKey =>
			DeviceGroupHelper.GetIconKey(DeviceGroup.GsmModem);
		#endregion
		#region Params

		/// <summary>
		/// Получить список каналов и параметров, имеющихся на источнике
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			// Yields the base entries first, then the channel, then the parameters, lazily on each
			// enumeration.
			get
			{
				foreach (var item in base.ParamSet)
					yield return item;

				foreach (var item in Params.Channels)
					yield return item;

				foreach (var item in Params.Parameters)
					yield return item;
			}
		}
		#endregion
		#endregion
		#region PulsarDeviceModel Impelentation

		/// <summary>
		/// The base type obtains its driver through here, so it gets the same Modem4G2GDriver type
		/// the dashboard code uses.
		/// </summary>
		protected override PulsarDeviceDriver CreatePulsarDriver()
		{
			return CreateDriver();
		}

		/// <summary>
		/// Создать драйвер Модема
		/// </summary>
		/// <returns>
		/// Созданный драйвер
		/// </returns>
		public Modem4G2GDriver CreateDriver()
		{
			return CreateDriver<Modem4G2GDriver>();
		}

		protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			// Only the first read task for the serial-number parameter is taken; any further ones
			// stay in the list for the base.
			var serialTask = source.OfType<ReadCurrentParamTaskInfo>().FirstOrDefault(t => Equals(t.ParamKind, Params.SerialNumberParameter));

			if (serialTask != null)
			{
				// Removed before the base call so the base does not process it as well; the
				// caller's list is changed in place.
				source.Remove(serialTask);

				// The result is the SerialNumber value fixed at construction, so this read makes
				// no exchange with the device.
				serialTask.Execute(
					this,
					() =>
					{
						serialTask.ResultReceive(
							this,
							new[]
							{
								new ParamTaskValue(ValueData.FromUnsigned(SerialNumber)),
							});
					});
			}

			// The remaining tasks, with the serial-number read already taken out, go to the base
			// implementation.
			base.ExecuteParamTask(source);
		}
		#endregion

		#region Определение пользовательских событий и действий над устройством

		#region Возможности ошибочного режима

		#region Ошибки

		/// <summary>
		/// Обновить данные панели состояния
		/// </summary>
		private async void RefreshErrorsInfoDashboard()
		{
			// Rebuilding the items on each refresh keeps the two slots at indices 0 and 1 and
			// drops any text left from an earlier refresh.
			errorsInfoDashboard.Items.Clear();
			errorsInfoDashboard.Add("Текущие ошибки");
			errorsInfoDashboard.Add("Накопленные ошибки");
			// Both values stay null unless the connection task reaches their reads; a null value
			// leaves its freshly added item as it is.
			uint? currentErrors = null, accumulatedErrors = null;

			await this.CreateConnectionTask(
				() =>
				{
					Modem4G2GDriver driver = CreateDriver();

					Log.Message(
						"Чтение текущих ошибок устройства «{0}»...",
						LoggerLevel.Debug,
						this);
					// Current errors come from a channel read, while accumulated errors come from
					// a driver property.
					var state = driver.NetReadChannels(Modem4G2GDriver.ErrorsChannelInfo);
					// The channel value is cast to uint; this is the bitmask later rendered line
					// by line.
					currentErrors = (uint)state[Modem4G2GDriver.ErrorsChannelInfo];
					Log.Message(
						"Успешно прочитаны текущие ошибки устройства «{0}»",
						LoggerLevel.Info);

					Log.Message(
						"Чтение накопленных ошибок устройства «{0}»...",
						LoggerLevel.Debug,
						this);
					accumulatedErrors = driver.NetAccumulatedErrors;
					Log.Message(
						"Успешно прочитаны накопленные ошибки устройства «{0}»",
						LoggerLevel.Info);
				});

			// Runs once the awaited connection task has completed normally, whether or not both
			// values were read.
			errorsInfoDashboard.RefreshCommand.AsyncFinalize();

			ErrorsDashboardDisplayData(currentErrors, accumulatedErrors);
		}

		private void ErrorsDashboardDisplayData(uint? currentErrors, uint? accumulatedErrors)
		{
			// Local helper that turns a 32-bit mask into one text line per set bit.
			string ErrorsToString(uint mask)
			{
				StringBuilder builder = new StringBuilder();
				// Example: mask 9 sets bits 0 and 3 and gives "сброс" and "батарея разряжена" on
				// separate lines, provided index b of the array corresponds to bit b.
				bool[] bits = Bitmask.Parse32(mask);
				for (byte b = 0; b < bits.Length; b++)
				{
					if (bits[b])
					{
						// Bit 2 and every bit above 7 have no entry in errorsNames, so each of
						// them shows as "неизвестная ошибка".
						if (errorsNames.TryGetValue(b, out string errorItem))
						{
							builder.AppendLine(errorItem);
						}
						else
						{
							builder.AppendLine("неизвестная ошибка");
						}
					}
				}

				// AppendLine adds Environment.NewLine after every entry; removing two characters
				// drops the final line break where that newline is "\r\n".
				if (builder.Length > 0)
					builder.Remove(builder.Length - 2, 2);
				string result = builder.ToString();

				// A mask of 0 sets no bits and leaves the builder empty, so the text becomes
				// "ошибок нет".
				if (string.IsNullOrEmpty(result))
					result = "ошибок нет";

				return result;
			}

			if (errorsInfoDashboard == null)
				throw new ArgumentNullException(nameof(errorsInfoDashboard));

			// Each slot is updated only when its value was read, so a slot whose read did not
			// happen keeps its previous content.
			if (currentErrors != null)
				errorsInfoDashboard.Items[0].Content = ErrorsToString((uint)currentErrors);

			if (accumulatedErrors != null)
				errorsInfoDashboard.Items[1].Content = ErrorsToString((uint)accumulatedErrors);
		}

		private ICommand ResetErrorsCommand { get; }

		/// <summary>
		/// Сбросить накопленные ошибки
		/// </summary>
		private async void ResetErrors()
		{
			// The write and the dashboard update both run inside the connection task.
			await this.CreateConnectionTask(
				() =>
				{
					Modem4G2GDriver driver = CreateDriver();

					Log.Message(
						"Сброс накопленных ошибок устройства «{0}»...",
						LoggerLevel.Debug,
						this);
					// The write goes through DriverProcessingPrivileged, while the reads in the
					// refresh handler call the driver directly.
					DriverProcessingPrivileged(
						() =>
						{
							// Writing 0 clears every bit of the accumulated mask.
							driver.NetAccumulatedErrors = 0;
						});
					Log.Message(
						"Успешно сброшены накопленные ошибки устройства «{0}»",
						LoggerLevel.Info);

					// After the clear, the accumulated slot takes the current-errors text instead
					// of being read again from the device.
					errorsInfoDashboard.Items[1].Content = errorsInfoDashboard.Items[0].Content;
				});

			// Finalizes the reset command once the connection task has completed normally.
			ResetErrorsCommand.AsyncFinalize();
		}

		#endregion

		#region Запуски
		
		/// <summary>
		/// Выполнить запуск 4G2G модема
		/// </summary>
		protected void RunConnection()
		{
			// Runs through DriverProcessing directly rather than through CreateConnectionTask as
			// the dashboard handlers do.
			Modem4G2GDriver driver = CreateDriver<Modem4G2GDriver>();

			DriverProcessing(
				() =>
				{
					Log.Message("Запрос на внеочередной запуск модуля GSM/NB-IoT «{0}»...", LoggerLevel.Debug, this);
					// Sends the request to start the GSM/NB-IoT module outside its regular
					// schedule, as the surrounding log messages describe.
					driver.ForseConnect();
					Log.Message("Успешно выполнен запрос на внеочередной запуск модуля GSM/NB-IoT", LoggerLevel.Info);
				});
		}
		#endregion
		#endregion
		#endregion
	}
}
