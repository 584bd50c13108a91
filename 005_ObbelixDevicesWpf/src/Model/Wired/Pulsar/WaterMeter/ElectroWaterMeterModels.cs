/*
 * Defines device models for two Pulsar electronic water meter products, numbered 16 and 32 by the
 * code. Each model turns its device's error mask into the shared Errors flags with its own bit
 * layout, and creates its matching driver. Each model also has a private factory node that
 * identifies a device by the product number in the VersionInfo stored under
 * PulsarIotDeviceModel.VersionProperty. If that value is not yet available, the node asks for the
 * property first. The node then builds the model from a property storage, and the public static
 * Info field exposes that node.
 */
using System;

using Obbelix.Helpers;
using Obbelix.Devices;
using Obbelix.Devices.Info;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Utils.Converters;
using Obbelix.Devices.Wpf.Param.Accessors;
using Obbelix.Devices.Wpf.Param.Models;
using Obbelix.Devices.Wpf.Param.Readers;
using Obbelix.Devices.Wpf.Param.Readers.VisualComposite;
using Obbelix.Devices.Wpf.Param.Readers.VisualComposite.ButtonReaders;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Param.Writers;
using Obbelix.Devices.Wpf.Valid;
using Obbelix.Wpf.DataTemplates;
using Obbelix.Wpf.Binding;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter
{
	#region V16

	/// <summary>
	/// Модель счетчика ПУЛЬСАР 1М, "2.0", "2.1" или "3.0" (WASION DN50-DN80) v16
	/// </summary>
	public sealed class ElectroWaterMeterV16Model : ElectroWaterMeterModel
	{
		#region Constructors

		/// <summary>
		/// The constructor is internal, so the factory node's CreateInternal is the way the model
		/// gets built from a property storage.
		/// </summary>
		internal ElectroWaterMeterV16Model(PropertyDeviceInfoStorage storage) : base(storage) { }
		
		#endregion

		#region Overrides

		/// <summary>
		/// Reads only bits 0 to 11; higher bits of the mask are ignored. Several bits fold into one
		/// flag: bits 2, 3 and 6 into HardwareMalfunction, and bits 7 and 8 into FlowMeter.
		/// </summary>
		protected override Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.ElectroWaterMeterModel.Errors EncodeErrors(uint errorMask)
		{
			bool[] bits = Obbelix.Helpers.Bitmask.Parse32(errorMask);
			// Example: a mask of 0x44 sets bits 2 and 6, giving HardwareMalfunction only.
			return new Errors
			{
				HardwareMalfunction = bits[2] || bits[3] || bits[6],
				LowBatteryVoltage = bits[1],
				Transceiver = bits[5],
				FlowMeter = bits[7] || bits[8],
				ConsumptionAboveThreshold = bits[11],
				ConsumptionBelowThreshold = bits[10],
				ReverseFlow = bits[9],
				MagnetDetector = bits[4],
				Reset = bits[0]
			};
		}

		#endregion

		#region Methods

		/// <summary>
		/// Supplies the V16-specific driver type to the base class's generic CreateDriver.
		/// </summary>
		public override ElectroWaterMeterDriver CreateDriver()
		{
			return CreateDriver<ElectroWaterMeterV16Driver>();
		}

		#endregion

		#region Infos

		/// <summary>
		/// Pairs creation and identification for the V16 model, so a single node both recognises
		/// the device and builds its model.
		/// </summary>
		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs)
				: base(name, childs)
			{ }

			protected override BaseDeviceModel CreateInternal(Obbelix.Devices.Wpf.Info.PropertyDeviceInfoStorage storage)
			{
				return new ElectroWaterMeterV16Model(storage);
			}



			/// <summary>
			/// Identification takes two steps: with no VersionInfo in the scope, it returns
			/// feedback naming VersionProperty so that property can be read first, and it decides
			/// only once the version is present.
			/// </summary>
			IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				VersionInfo version = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
				if (version == null)
					return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

				// Only product 16 matches; any other product number falls through to a null
				// result.
				if (version.Product == 16)
					return new SuccessIdentifyDeviceFeedback(Info);

				return null;
			}
			/// <summary>
			/// Identification by a single property is not offered by this node and throws
			/// NotSupportedException.
			/// </summary>
			IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Информация об одном типе устройства
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
			"e4941cef9a804ce8bbede53b00ee3cee"
		);

		#endregion
	}
	#endregion

	#region V32

	/// <summary>
	/// Модель счетчика ПУЛЬСАР 3М v3.0 (LUTRA DN15-DN400) v32
	/// </summary>
	public sealed class ElectroWaterMeterV32Model : ElectroWaterMeterModel
	{
		#region Constructors

		internal ElectroWaterMeterV32Model(PropertyDeviceInfoStorage storage) : base(storage) { }
		
		#endregion

		#region Overrides

		/// <summary>
		/// The bit layout differs from V16: bit 1 is a hardware fault here but low battery in V16,
		/// and bits 6 to 12 except 9 are flow-meter faults. For example, a mask of 0x201 sets bits
		/// 0 and 9, giving Reset and MagnetDetector.
		/// </summary>
		protected override Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.ElectroWaterMeterModel.Errors EncodeErrors(uint errorMask)
		{
			bool[] bits = Obbelix.Helpers.Bitmask.Parse32(errorMask);
			return new Errors
			{
				// Ошибка HardwareMalfunction при установке хотя бы одного бита1,2 или 3
				HardwareMalfunction = bits[1] || bits[2] || bits[3],
				LowBatteryVoltage = bits[4],
				Transceiver = bits[5],
				// Ошибка FlowMeter при установке хотя бы одного @флага ошибок" 6,7,10,12,11,8
				FlowMeter = bits[6] || bits[7] || bits[10] || bits[12] || bits[11] || bits[8],
				ConsumptionAboveThreshold = bits[14],
				ConsumptionBelowThreshold = bits[13],
				ReverseFlow = false,
				MagnetDetector = bits[9],
				Reset = bits[0]
			};
		}

		#endregion

		#region Methods

		/// <summary>
		/// Supplies the V32-specific driver type to the base class's generic CreateDriver.
		/// </summary>
		public override ElectroWaterMeterDriver CreateDriver()
		{
			return CreateDriver<ElectroWaterMeterV32Driver>();
		}

		#endregion

		#region Infos

		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs)
				: base(name, childs)
			{ }

			protected override BaseDeviceModel CreateInternal(Obbelix.Devices.Wpf.Info.PropertyDeviceInfoStorage storage)
			{
				return new ElectroWaterMeterV32Model(storage);
			}



			IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				VersionInfo version = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
				if (version == null)
					return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

				// Only product 32 matches this node, so V16 and V32 devices are told apart by the
				// product number alone.
				if (version.Product == 32)
					return new SuccessIdentifyDeviceFeedback(Info);

				return null;
			}
			IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Информация об одном типе устройства
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
			"d6b23ac46e3944adb4cd8deab8eb63d2"
		);

		#endregion
	}
	#endregion
}
