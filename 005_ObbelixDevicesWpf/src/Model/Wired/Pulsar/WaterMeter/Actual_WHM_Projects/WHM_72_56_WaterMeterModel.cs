/*
 * Model for Pulsar ultrasonic water meters that report product number 72 or 56, which share this
 * one class and factory node. The factory node checks the product in the version read from the
 * device, reads static device information, and reports success with Info; CreateInternal then
 * builds this model. The overrides declare fifteen error bits and eight diagnostic and pulse
 * channels, the driver properties to show, an ultrasonic meter type, and two extra error labels
 * and events for bits 13 and 14. Unlike the product 48 model, identification sets no archive
 * channel mask here.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects
{
    public sealed class WHM_72_56_WaterMeterModel : GenericWaterMeterModel
	{
		/// <summary>
		/// Shared factory node with a fixed id; it is both the identification target returned on
		/// success and the creator of this model.
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("ef1f5d59-e053-436e-9f22-fdd33c4bd7d1");

		/// <summary>
		/// Error bits 0 to 14, all reported; bits 13 and 14 get their labels and events from the
		/// overrides below.
		/// </summary>
		protected override List<ulong> AvailableErrorIndexes { get; } = new()
        {
            0,      //Сброс при включении
            1,      //Ошибка ПЗУ (Flash)
            2,      //Ошибка EEPROM
            3,      //Ошибка Часового кварца
            4,      //Низкое напряжение батареи
            5,      //Ошибка чtрансивера
            6,      //Ошибка кварцевого резонатора УЗ
            7,      //Неудачная инициализация УЗ
            8,      //Неудачный локальный тест микросхемы
            9,      //Потеряна связь с микросхемой УЗ
            10,     //Волновая передача не в норме
            11,     //Дополнительный канал OK или неисправен
            12,     //Ошибка контроля Q
            13,     //Высокий уровень акустического шума
            14      //Низкий уровень ультразвука
        };

        /// <summary>
        /// Channels 0, 1 and 6 to 11; channels 2 to 5 are not exposed for this product.
        /// </summary>
        protected override List<ulong> AvailableChannelIndexes { get; } = new()
        {
            0,  //Импульсы общего расхода
            1,  //Импульсы расхода воды в прямом направлении
            6,  //Стабильность волновой передачи
            7,  //Диагностика УЗ головки #1
            8,  //Диагностика УЗ головки #2
            9,  //Отношение амплитуд АЦП = Амплитуда АЦП прямого вапульса/Амплитуда АЦП обратного импульса
            10, //Диагностика УЗ головки #1, тестовый выстрел
            11  //Диагностика УЗ головки #2, тестовый выстрел
        };

        /// <summary>
        /// The constructor only sets the icon name in the summary after the base constructor has
        /// run.
        /// </summary>
        public WHM_72_56_WaterMeterModel(PropertyDeviceInfoStorage storage)
			: base(storage)
		{
			this.summaryInfo.IconName = "015_Water";
        }

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs)
				: base(id, childs)
			{ }

			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
				=> new WHM_72_56_WaterMeterModel(storage);

			/// <summary>
			/// Same three-step check as the other Pulsar models, but it accepts two product
			/// numbers.
			/// </summary>
			public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				// If the version is not yet in the scope, the feedback asks for VersionProperty
				// and identification can be retried once it is read.
				if (propertyScope[PulsarIotDeviceModel.VersionProperty] is not VersionInfo version)
					return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

				// Any product other than 72 or 56 returns null, meaning this is not the device.
				if (version.Product != 72 && version.Product != 56)
					return null;

				// Static device information is read only after the product has matched, so other
				// products never trigger that read.
				ReadStaticDeviceInformation(context, propertyScope);

				return new SuccessIdentifyDeviceFeedback(Info);
			}

			/// <summary>
			/// Per-property identification is not supported and always throws.
			/// </summary>
			public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
				=> throw new NotSupportedException();
		}

		/// <summary>
		/// A fresh list is built on every read. Most entries are single driver property names,
		/// while the two pulse output entries are three-step paths from the pulse cables parameters
		/// through Output1 to the Weight and Duration fields.
		/// </summary>
		protected override List<string[]> AvailablePropertyNames
		{
			get
			{
				List<string[]> propsNames = new();
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetWorkingWithErrorsDuration) });
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetWorkingDuration) });
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetBatteryVoltage) });
				propsNames.Add(new[] {nameof(GenericWaterMeterDriver.NetPusleCablesParameters), nameof(GenericWaterMeterDriver.PulseCablesParameters.Output1), nameof(GenericWaterMeterDriver.PulseCablesParameters.PulseOutput.Weight)});
				propsNames.Add(new[] {nameof(GenericWaterMeterDriver.NetPusleCablesParameters), nameof(GenericWaterMeterDriver.PulseCablesParameters.Output1), nameof(GenericWaterMeterDriver.PulseCablesParameters.PulseOutput.Duration)});
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetMBusNetworkAddress) });
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetConsumption) });
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetMicrocontrollerTemperature)});

				return propsNames;
			}
		}

		/// <summary>
		/// Ultrasonic, in contrast with the mechanical WHM 48.
		/// </summary>
		protected override ConsumptionMeterTypes GetConsumptionMeterType() => ConsumptionMeterTypes.Ultrasonic;

		/// <summary>
		/// Extends the base label map with bits 13 and 14, the two ultrasonic signal bits at the
		/// end of AvailableErrorIndexes.
		/// </summary>
		protected override IDictionary<ulong, string> CreateErrorMask()
		{
			IDictionary<ulong, string> errors = base.CreateErrorMask();
			errors.Add(13, "Высокий уровень акустического шума");
			errors.Add(14, "Низкий уровень ультразвука");
			return errors;
		}

		/// <summary>
		/// Adds two warning-category events for bits 13 and 14 to the base events; the bit 14 event
		/// also carries a note that flow cannot be measured because of acoustic interference.
		/// </summary>
		protected override List<EventModel> GetErrorEvents()
		{
			List<EventModel> errors = base.GetErrorEvents();
			errors.Add(EventModel.CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 13, CategoryKind.Warning));
			errors.Add(EventModel.CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 14, CategoryKind.Warning, "Измерение расхода невозможно из-за помех в акустическом канале"));
			return errors;
		}
	}
}
