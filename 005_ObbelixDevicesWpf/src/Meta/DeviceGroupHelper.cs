/*
 * Extension methods that map a DeviceGroup to a Russian display name and to an icon resource key.
 * A value without a matching case throws ArgumentOutOfRangeException.
 */
using System;

namespace Obbelix.Devices.Wpf.Meta
{
	internal static class DeviceGroupHelper
	{
		/// <summary>
		/// Every group listed here, including Unknown, gets a name. Any other value reaches the
		/// default branch and throws.
		/// </summary>
		public static string GetFriendlyName(this DeviceGroup group)
		{
			switch (group)
			{
				case DeviceGroup.WaterMeter:
					return "Водосчетчик";
				case DeviceGroup.HeatMeter:
					return "Теплосчетчик";
				case DeviceGroup.HeatMeterCalc:
					return "Вычислитель тепловой энергии";
				case DeviceGroup.HeatCostAllocator:
					return "Распределитель тепла";
				case DeviceGroup.ElectroMeter:
					return "Электросчетчик";
				case DeviceGroup.PulseCounter:
					return "Счетчик импульсов";
				case DeviceGroup.DigitalInput:
					return "Модуль дискретного ввода";
				case DeviceGroup.DigitalOutput:
					return "Модуль дискретного вывода";
				case DeviceGroup.AnalogInput:
					return "Модуль аналогового ввода";
				case DeviceGroup.AnalogOutput:
					return "Модуль аналогового вывода";
				case DeviceGroup.GasMeter:
					return "Счетчик газа";
				case DeviceGroup.GasDetector:
					return "Сигнализатор загазованности";
				// Unknown gets a generic device name rather than empty text.
				case DeviceGroup.Unknown:
					return "Устройство";
				case DeviceGroup.UspdController:
					return "Контроллер УСПД";
				case DeviceGroup.GsmModem:
					return "GSM модем";
				case DeviceGroup.FlowMeter:
					return "Расходомер";
				case DeviceGroup.WaterMeterModule:
					return "Модуль счетчика воды";
				default:
					throw new ArgumentOutOfRangeException(nameof(group));
			}
		}

		/// <summary>
		/// Only some groups have an icon key. HeatCostAllocator, the digital and analog modules,
		/// GasDetector and UspdController fall to the default branch and throw, even though
		/// GetFriendlyName accepts them.
		/// </summary>
		public static string GetIconKey(this DeviceGroup group)
		{
			switch (group)
			{
				case DeviceGroup.ElectroMeter:
					return "Device.Pulsar.Electro.Basic";
				// WaterMeter and WaterMeterModule share one icon key.
				case DeviceGroup.WaterMeter:
				case DeviceGroup.WaterMeterModule:
					return "Device.Pulsar.Water.Basic";
				case DeviceGroup.HeatMeter:
					return "Device.Pulsar.Heat.Basic";
				case DeviceGroup.HeatMeterCalc:
					return "Device.Pulsar.HeatCalc.Basic";
				case DeviceGroup.GasMeter:
					return "Device.Pulsar.Gas.Basic";
				case DeviceGroup.GsmModem:
					return "Device.Pulsar.GsmModem.Basic";
				case DeviceGroup.FlowMeter:
					return "Device.Pulsar.FlowMeter.Basic";
				case DeviceGroup.PulseCounter:
					return "Device.Pulsar.PulseCounter.Basic";
				// Unknown uses a separate key outside the Pulsar set.
				case DeviceGroup.Unknown:
					return "Device.Unknown.Ghost";
				default:
					throw new ArgumentOutOfRangeException(nameof(group));
			}
		}
	}
}
