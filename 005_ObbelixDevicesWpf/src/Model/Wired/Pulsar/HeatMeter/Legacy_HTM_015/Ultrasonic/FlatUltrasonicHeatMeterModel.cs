/*
 * Defines the device model for a Pulsar legacy ultrasonic heat meter on top of HeatMeterModel. It
 * adds error, energy and cooling-energy parameters, merges their channels into the archive, and
 * registers the device's error events. A private factory node accepts a device only if its version
 * has product 15 and a modification whose tens digit is 1 or 4, then confirms it by serial number.
 * After a successful identification it reads the universal-mode flag through the driver into the
 * property scope. The constructor later reads that flag from storage for the dashboard.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic
{
	public class FlatUltrasonicHeatMeterModel:HeatMeterModel
	{
		#region Static properties

		/// <summary>
		/// Defaults to false. It is written during identification and read back in the constructor.
		/// </summary>
		public static readonly BoolPropertyDeviceInfo isUniversalModeEnabledProperty = new BoolPropertyDeviceInfo("aefdf014-ba05-462b-8db1-347f2107abe8", false);

		/// <summary>
		/// The universal-mode property is passed to the factory node as its only child property.
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("8ddc0c29-2208-41f5-e660-57d26fc1df99", isUniversalModeEnabledProperty);
		
		/// <summary>
		///     Карта возможных ошибочных состояний
		/// </summary>
		public static Dictionary<byte, string> ErrorMap { get; } = new Dictionary<byte, string>
		{
			{0, "батарея питания"},
			{1, "EEPROM"},
			{2, "сброс ОЗУ"},
			{3, "неисправность часового кварца"},
			{4, "неисправность RF трансивера"},
			{5, "термометр подачи"},
			{6, "термометр обратки"},
			{7, "перепад температур"},
			{8, "реверсивный поток воды"},
			{9, "высокий уровень акустического шума"},
			{10, "низкий уровень ультразвука"},
			{16, "низкий расход"},
			{17, "высокий расход"},
			{18, "договорной перепад температур"},
			{19, "ошибка датчиков давления"},
			{24, "нет воды"},
			{25, "аппаратный сбой"}
		};

		#endregion

		#region Overrided base properties

		/// <summary>
		/// Inserts extra parameters right after matching base parameters instead of appending them.
		/// For example, base [A, Мощность-param, B] on a heating-only heat meter yields [A,
		/// Мощность-param, energy, B].
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				foreach (var param in base.ParamSet)
				{
					yield return param;
					// Matches on the parent group's exact name. Water meters get nothing extra
					// here, and continue moves straight to the next base parameter.
					if (param.Parent.Name == "Мощность")
					{
						if (IsWaterMeter)
							continue;
						yield return Params.energy;
						// Cooling energy appears for every accounting type except pure Heating.
						if (EnergyAccountingType != HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType.Heating)
							yield return Params.coolingEnergy;
					}
					// This is a substring match, so errors is yielded once after each base
					// parameter whose group name contains it.
					if (param.Parent.Name.Contains("Температура прибора"))
						yield return Params.errors;
				}
			}
		}

		#endregion

		public FlatUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
			// Water meters get no universal-mode line on the dashboard. Other meters show the
			// value stored under isUniversalModeEnabledProperty, which is false when it was never
			// set.
			if (IsWaterMeter == false)
			{
				var isUniversalModeEnabled = storage.Get(isUniversalModeEnabledProperty);
				aboutDashboard.Add("Универсальный режим", isUniversalModeEnabled ? "Включен" : "Выключен");
			}
		}

		#region Create pulsar driver

		/// <summary>
		/// Delegates to the typed CreateDriver so base-class code and direct callers build the same
		/// concrete driver.
		/// </summary>
		protected override PulsarDeviceDriver CreatePulsarDriver()
		{
			return CreateDriver();
		}

		public FlatUltrasonicHeatMeterDriver CreateDriver()
		{
			return CreateDriver<FlatUltrasonicHeatMeterDriver>();
		}

		#endregion

		#region Overrided

		/// <summary>
		/// Copies the incoming channels into a new list before adding errors, energy and cooling
		/// energy, so the caller's sequence is left unmodified.
		/// </summary>
		protected override IEnumerable<ParamKindInfo> GetArchiveChannels(IEnumerable<ChannelParamDataInfo> archivableChannels)
		{
			var channels = new List<ChannelParamDataInfo>(archivableChannels);
			channels.AddRange(Params.ArchivableChannels);
			return base.GetArchiveChannels(channels);
		}

		/// <summary>
		/// Uses the same codes as ErrorMap, plus 20–23 and 26–27. Those extra codes have events
		/// here but no entry in ErrorMap.
		/// </summary>
		protected override List<EventModel> GetEvents()
		{
			List<EventModel> events = base.GetEvents();
			events.AddRange(new List<EventModel>
			{
				EventModel.CreateError("Прибор", "Батарея питания разрядилась", 0, CategoryKind.Alarm),
				EventModel.CreateError("Прибор", "Ошибка чтения/записи EEPROM", 1, CategoryKind.Alarm),
				EventModel.CreateError("Прибор", "Сброс ОЗУ", 2, CategoryKind.Alarm),
				EventModel.CreateError("Прибор", "Неисправность часового кварца", 3, CategoryKind.Alarm),
				EventModel.CreateError("Радиоканал", "Неисправность RF трансивера", 4, CategoryKind.Alarm),
				EventModel.CreateError("Датчики", "Подающий термометр", 5, CategoryKind.Alarm, description: "Неисправность термометра в подающем трубопроводе"),
				EventModel.CreateError("Датчики", "Обратный термометр", 6, CategoryKind.Alarm, description: "Неисправность термометра в обратном трубопроводе"),
				EventModel.CreateError("Датчики", "Перепад температур", 7, CategoryKind.Warning, "Температура подачи меньше температуры обратки"),
				EventModel.CreateError("Расходомер", "Реверсивный поток воды", 8, CategoryKind.Warning),
				EventModel.CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 9, CategoryKind.Warning),
				EventModel.CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 10, CategoryKind.Warning, description:"Измерение расхода невозможно из-за помех в акустическом канале"),
				EventModel.CreateError("Расходомер", "Низкий расход", 16, CategoryKind.Warning),
				EventModel.CreateError("Расходомер", "Высокий расход", 17, CategoryKind.Warning),
				EventModel.CreateError("Датчики", "Договорной перепад температур", 18, CategoryKind.Warning),
				EventModel.CreateError("Датчики", "Ошибка датчиков давления", 19, CategoryKind.Alarm),
				EventModel.CreateError("Расходомер", "Ошибка баланса масс", 20, CategoryKind.Warning),
				EventModel.CreateError("Расходомер", "Ошибка баланса энергии", 21, CategoryKind.Warning),
				EventModel.CreateError("Расходомер", "Низкий расход расходомера 2", 22, CategoryKind.Warning),
				EventModel.CreateError("Расходомер", "Высокий расход расходомера 2", 23, CategoryKind.Warning),
				EventModel.CreateError("Датчики", "Нет воды", 24, CategoryKind.Warning),
				EventModel.CreateError("Прибор", "Аппаратный сбой", 25, CategoryKind.Alarm),
				EventModel.CreateError("Расходомер", "Низкий расход расходомера 3", 26, CategoryKind.Warning),
				EventModel.CreateError("Расходомер", "Высокий расход расходомера 3", 27, CategoryKind.Warning)
			});
			return events;
		}

		#endregion

		#region Account params

		/// <summary>
		/// Shadows the base Params so the static fields below are initialised together in one
		/// static constructor.
		/// </summary>
		protected class Params : HeatMeterModel.Params
		{
			#region Params

			public static readonly ParamKindInfo energy;

			public static readonly ParamKindInfo coolingEnergy;

			/// <summary>
			/// Filled in a fixed order: errors, energy, cooling energy.
			/// </summary>
			internal static readonly IList<ChannelParamDataInfo> ArchivableChannels;

			public static readonly ParamKindInfo errors;
			
			#endregion

			#region Class constructors

			static Params()
			{
				ArchivableChannels = new List<ChannelParamDataInfo>();

				// The errors channel uses ErrorMaskValueFormat over ErrorMap, so displayed text
				// comes only from codes present in that map.
				ChannelParamDataInfo errorsParam = new ChannelParamDataInfo("df2af572-610e-470a-eb88-96c5cf241393", "Ошибки", AccountValueGroup.Interval, new ErrorMaskValueFormat(ErrorMap), ValueUnit.Empty, new ParamVisualInfo(4.2)
					, FlatUltrasonicHeatMeterDriver.Channels.ErrorFlagsChannelInfo);
				ArchivableChannels.Add(errorsParam);
				errors = new ParamKindInfo(errorsParam, CurrentValueKind.ReadOnly);

				ParamGroupInfo energies = new ParamGroupInfo("dc118d2c-0f09-4aaa-eec0-89e21f8fea1a", "Энергии");

				// Energy is limited to 0–9999.9999 and belongs to the Энергии group. Its channel
				// comes from UltrasonicHeatMeterDriver, while cooling energy's channel comes from
				// FlatUltrasonicHeatMeterDriver.
				var energyParam = new ChannelParamDataInfo("62d50b55-a401-4d25-8917-a40dde245fe0", "Энергия", AccountValueGroup.Integral, new RealValueFormat(6, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(9999.9999))), ValueUnit.Empty, new ParamVisualInfo(1.3)
					, UltrasonicHeatMeterDriver.EnergyChannelInfo);
				energies.AddChilds(energyParam);
				ArchivableChannels.Add(energyParam);
				energy = new ParamKindInfo(energyParam, CurrentValueKind.ReadOnly);

				var coolingEnergyParam = new ChannelParamDataInfo("1ac51b57-c201-49db-837b-7542eda11d0a", "Энергия охлаждения", AccountValueGroup.Integral, new RealValueFormat(6, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(9999.9999))), ValueUnit.Empty, new ParamVisualInfo(2)
					, FlatUltrasonicHeatMeterDriver.CoolingEnergyChannelInfo);
				energies.AddChilds(coolingEnergyParam);
				ArchivableChannels.Add(coolingEnergyParam);
				coolingEnergy = new ParamKindInfo(coolingEnergyParam, CurrentValueKind.ReadOnly);
			}

			#endregion
		}

		#endregion

		#region Node class


		/// <summary>
		/// Acts both as the factory that builds this model from storage and as the identifier that
		/// decides whether a connected device matches it.
		/// </summary>
		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
			{
			}

			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
			{
				return new FlatUltrasonicHeatMeterModel(storage);
			}

			IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				// A missing or non-VersionInfo version rejects the device by returning null.
				var ver = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
				if (ver == null)
					return null;
				if (ver.Product != 15)
					return null;
				// Integer division keeps the tens digit. For example, 12 gives 1 and 45 gives 4,
				// so both pass, while 23 gives 2 and is rejected.
				if ((ver.Modification/10 != 1) && (ver.Modification/ 10 != 4))
					return null;

				// Any non-success feedback is returned unchanged, and the universal-mode read
				// below is skipped.
				var feedback = IdentifyOnSerialNumberDevice(context, propertyScope, Info);

				if (feedback is SuccessIdentifyDeviceFeedback == false)
					return feedback;
				// почитаем статус универсального режима прибора
				var device = (PulsarDeviceModel) context;
				// Requires the context to be a PulsarDeviceModel, because the cast above throws
				// otherwise.
				var driver = device.CreateDriver<FlatUltrasonicHeatMeterDriver>();

				// The flag is read inside DriverProcessing and stored in the property scope under
				// isUniversalModeEnabledProperty.
				device.DriverProcessing(() =>
				{
					Log.Message("Чтение статуса универсального режима устройства «{0}»...", LoggerLevel.Quiet, device);
					var isUniversalMode = driver.NetEnergyAndTemperatureMeteringInfo.NetIsUniversalModeEnabled;
					Log.Message("Успешно прочитан статус универсального режима", LoggerLevel.Silence);
					propertyScope.Set(isUniversalModeEnabledProperty, isUniversalMode);
				});

				// Returns the serial-number success feedback once the universal-mode read has run.
				return feedback;
			}

			IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				// Offers no per-property identification and returns null for every property.
				return null;
			}
		}

		#endregion
	}
}
