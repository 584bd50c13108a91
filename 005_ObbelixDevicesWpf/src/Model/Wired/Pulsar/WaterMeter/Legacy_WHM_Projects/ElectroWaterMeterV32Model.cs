/*
 * Legacy electronic water meter model for product number 32, with the same structure as the V16
 * model but a different error word layout. The static constructor builds a label mask for fifteen
 * bits and two read-only error parameters, current and saved, which ParamSet appends after the
 * base parameters. EncodeErrors maps the bits onto the shared Errors flags, and CreateDriver
 * returns a V32 driver. During identification the product is checked, the network address is read
 * through a driver into the scope, and Info is returned.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects;

public sealed class ElectroWaterMeterV32Model : ElectroWaterMeterModel
{
	/// <summary>
	/// Factory node with a fixed id; returned on a product 32 match and used by CreateInternal to
	/// build this model.
	/// </summary>
	public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("d6b23ac46e3944adb4cd8deab8eb63d2");

	/// <summary>
	/// Shared by all instances and filled only by the static constructor.
	/// </summary>
	private static readonly List<ParamKindInfo> ErrorParameters = new();
	
	/// <summary>
	/// Bit positions 0 to 14 of the V32 error word; seven of them, from BIT_MD_DATA_LEN to
	/// BIT_MD_Q_HIGH, are flow meter bits.
	/// </summary>
	private const int BIT_RAM = 0;
	private const int BIT_ROM = 1;
	private const int BIT_EEPROM = 2;
	private const int BIT_LFXO = 3;
	private const int BIT_BAT = 4;
	private const int BIT_RF = 5;
	private const int BIT_MD_DATA_LEN = 6;
	private const int BIT_MD_CRC = 7;
	private const int BIT_MD_WRITE = 8;
	private const int BIT_MD_MAGNET = 9;
	private const int BIT_MD_Q_DIFF_LOW = 10;
	private const int BIT_MD_Q_LOW = 11;
	private const int BIT_MD_Q_HIGH = 12;
	private const int BIT_C_LOW = 13;
	private const int BIT_C_HIGH = 14;

	internal ElectroWaterMeterV32Model(PropertyDeviceInfoStorage storage)
		: base(storage)
	{ }

	private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
	{
		public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs)
			: base(name, childs)
		{ }

		protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
			=> new ElectroWaterMeterV32Model(storage);

		/// <summary>
		/// Explicit interface implementation, so it can be called only through IIdentifyDeviceInfo.
		/// </summary>
		IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
		{
			// If no version has been read yet, this returns feedback that requests
			// VersionProperty.
			if (propertyScope[PulsarIotDeviceModel.VersionProperty] is not VersionInfo version)
				return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);
			// A product number other than 32 gives null, meaning no match.
			if (version.Product != 32)
				return null;
			
			// The driver is used here only to read NetAddress into the scope under AddressProperty
			// before success is reported.
			ElectroWaterMeterV16Driver driver = ((PulsarDeviceModel)context).CreateDriver<ElectroWaterMeterV16Driver>();
			propertyScope.Set(PulsarDeviceModel.AddressProperty, driver.NetAddress);
			return new SuccessIdentifyDeviceFeedback(ElectroWaterMeterV32Model.Info);
		}

		/// <summary>
		/// Per-property identification always throws.
		/// </summary>
		IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			=> throw new NotSupportedException();
	}

	/// <summary>
	/// Runs once, after the static field initialisers, so the ErrorParameters list exists before
	/// the two parameters are added.
	/// </summary>
	static ElectroWaterMeterV32Model()
	{
		ParamGroupInfo errorGroup = new(id: "1c4f7df2-e157-4723-9bd5-e85ad01b5a88", name: "Ошибки");
		// Six flow meter bits share one label, while the magnet bit gets its own label even though
		// its constant carries the same MD prefix.
		Dictionary<byte, string> errorMask = new()
		{
			{BIT_RAM, "сброс"},
			{BIT_ROM, "аппаратная неисправность"},
			{BIT_EEPROM, "внешняя память"},
			{BIT_LFXO, "часовой кварц"},
			{BIT_BAT, "разряд батареи"},
			{BIT_RF, "трансивер"},
			{BIT_MD_DATA_LEN, "расходомер"},
			{BIT_MD_CRC, "расходомер"},
			{BIT_MD_WRITE, "расходомер"},
			{BIT_MD_MAGNET, "магнит"},
			{BIT_MD_Q_DIFF_LOW, "расходомер"},
			{BIT_MD_Q_LOW, "расходомер"},
			{BIT_MD_Q_HIGH, "расходомер"},
			{BIT_C_LOW, "низкий расход"},
			{BIT_C_HIGH, "высокий расход"}
		};
		
		// Current errors come from NetCurrentErrors, formatted by the bit mask above, and are
		// read-only.
		var currentErrors = new DriverPropertyParamDataInfo(id: "434f5689-759a-4982-b758-0da78bbd07f1", name: "Текущие", group: AccountValueGroup.Instant, format: new ErrorMaskValueFormat(errorMask), unit: ValueUnit.Empty, visual: new ParamVisualInfo(2), driverPropertyName: new[] {nameof(ElectroWaterMeterV32Driver.NetCurrentErrors)});
		errorGroup.AddChilds(currentErrors);
		ErrorParameters.Add(new ParamKindInfo(currentErrors, CurrentValueKind.ReadOnly));
		
		// Saved errors use the same mask but read NetSavedErrors.
		var savedErrors = new DriverPropertyParamDataInfo(id: "842729f0-76e1-4b9b-bb1f-8ae5df9ff823", name: "Накопленные", group: AccountValueGroup.Instant, format: new ErrorMaskValueFormat(errorMask), unit: ValueUnit.Empty, visual: new ParamVisualInfo(2), driverPropertyName: new[] {nameof(ElectroWaterMeterV32Driver.NetSavedErrors)});
		errorGroup.AddChilds(savedErrors);
		ErrorParameters.Add(new ParamKindInfo(savedErrors, CurrentValueKind.ReadOnly));
	}
	/// <summary>
	/// Lazily yields the base parameters first and then the two error parameters.
	/// </summary>
	public override IEnumerable<ParamKindInfo> ParamSet
	{
		get
		{
			foreach (ParamKindInfo param in base.ParamSet)
				yield return param;
			foreach (ParamKindInfo param in ErrorParameters)
				yield return param;
		}
	}
	/// <summary>
	/// Each flag is read by bit position. For example, a word of 0x210, with bits 4 and 9 set,
	/// gives LowBatteryVoltage and MagnetDetector true. ReverseFlow is always false because this
	/// bit layout has no reverse-flow bit.
	/// </summary>
	protected override Errors EncodeErrors (uint errorMask)
	{
		bool[] mask = Bitmask.Parse32(errorMask);
		return new Errors()
		{
			HardwareMalfunction = mask[BIT_ROM] || mask[BIT_EEPROM] || mask[BIT_LFXO],
			LowBatteryVoltage = mask[BIT_BAT],
			Transceiver = mask[BIT_RF],
			FlowMeter = mask[BIT_MD_DATA_LEN] || mask[BIT_MD_CRC] || mask[BIT_MD_Q_DIFF_LOW] || mask[BIT_MD_Q_HIGH] || mask[BIT_MD_Q_LOW] || mask[BIT_MD_WRITE],
			ConsumptionAboveThreshold = mask[BIT_C_HIGH],
			ConsumptionBelowThreshold = mask[BIT_C_LOW],
			ReverseFlow = false,
			MagnetDetector = mask[BIT_MD_MAGNET],
			Reset = mask[BIT_RAM],
		};
	}

	/// <summary>
	/// Returns the V32 driver, typed as the base ElectroWaterMeterDriver.
	/// </summary>
	public override ElectroWaterMeterDriver CreateDriver()
		=> CreateDriver<ElectroWaterMeterV32Driver>();
}
