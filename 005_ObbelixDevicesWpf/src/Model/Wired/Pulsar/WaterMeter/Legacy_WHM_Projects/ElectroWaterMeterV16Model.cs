/*
 * Legacy electronic water meter model for product number 16. A static constructor builds one
 * shared error mask and two read-only parameters, current and saved errors, which ParamSet appends
 * after the base parameters. EncodeErrors folds the twelve device error bits into the broader
 * flags of the Errors object. Identification checks the product, reads the device network address
 * through a V16 driver, and returns Info, whose node creates this model.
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

public sealed class ElectroWaterMeterV16Model : ElectroWaterMeterModel
{
	/// <summary>
	/// Factory node with a fixed id; IdentifyDevice returns it on a product 16 match and
	/// CreateInternal builds the model from it.
	/// </summary>
	public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("e4941cef9a804ce8bbede53b00ee3cee");

	/// <summary>
	/// Filled once by the static constructor and shared by every instance, so each model yields the
	/// same two parameter objects.
	/// </summary>
	private static readonly List<ParamKindInfo> ErrorParameters = new();

	/// <summary>
	/// Bit positions in the device error word; EncodeErrors and the label mask both key on these
	/// values.
	/// </summary>
	private const int BIT_RAM = 0;
	private const int BIT_FLASH = 1;
	private const int BIT_EEPROM = 2;
	private const int BIT_BATTERY = 3;
	private const int BIT_MAGNET_DETECTOR = 4;
	private const int BIT_RADIO_UNIT = 5;
	private const int BIT_QUARTZ = 6;
	private const int BIT_METAL_DETECTOR_1 = 7;
	private const int BIT_METAL_DETECTOR_2 = 8;
	private const int BIT_REVERSE_FLOW = 9;
	private const int BIT_LOW_CONSUMPTION = 10;
	private const int BIT_HIGH_CONSUMPTION = 11;

	internal ElectroWaterMeterV16Model(PropertyDeviceInfoStorage storage)
		: base(storage)
	{ }

	private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
	{
		public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs)
			: base(name, childs)
		{ }

		protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
			=> new ElectroWaterMeterV16Model(storage);

		/// <summary>
		/// Implemented explicitly, so it is reachable only through IIdentifyDeviceInfo.
		/// </summary>
		IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
		{
			// A missing version returns feedback that requests VersionProperty before any driver
			// is created.
			if (propertyScope[PulsarIotDeviceModel.VersionProperty] is not VersionInfo version)
				return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);
			// Product numbers other than 16 return null, meaning no match.
			if (version.Product != 16)
				return null;
			
			// A driver is created from the context model and its NetAddress is stored in the
			// scope, so the address is known once the device is identified.
			ElectroWaterMeterV16Driver driver = ((PulsarDeviceModel)context).CreateDriver<ElectroWaterMeterV16Driver>();
			propertyScope.Set(PulsarDeviceModel.AddressProperty, driver.NetAddress);
			return new SuccessIdentifyDeviceFeedback(ElectroWaterMeterV16Model.Info);
		}

		/// <summary>
		/// Per-property identification always throws.
		/// </summary>
		IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			=> throw new NotSupportedException();
	}

	/// <summary>
	/// Runs once before the type is first used, after the field initialisers, so ErrorParameters
	/// already exists when items are added to it.
	/// </summary>
	static ElectroWaterMeterV16Model()
	{
		ParamGroupInfo errorGroup = new(id: "31dcd0d2-4635-493b-fa8f-211bc236ce36", name: "Ошибки");
		// Maps each bit to a display label; several bits share one label, such as flash, EEPROM
		// and quartz all shown as a hardware fault.
		Dictionary<byte, string> errorMask = new()
		{
			{BIT_RAM, "сброс"},
			{BIT_FLASH, "аппаратная неисправность"},
			{BIT_EEPROM, "аппаратная неисправность"},
			{BIT_BATTERY, "разряд батареи"},
			{BIT_MAGNET_DETECTOR, "магнит"},
			{BIT_RADIO_UNIT, "трансивер"},
			{BIT_QUARTZ, "аппаратная неисправность"},
			{BIT_METAL_DETECTOR_1, "расходомер"},
			{BIT_METAL_DETECTOR_2, "расходомер"},
			{BIT_REVERSE_FLOW, "обратный поток"},
			{BIT_LOW_CONSUMPTION, "низкий расход"},
			{BIT_HIGH_CONSUMPTION, "высокий расход"}
		};
		
		// Current errors are read from the driver's NetCurrentErrors and formatted through the bit
		// label mask; they are read-only.
		var currentErrors = new DriverPropertyParamDataInfo(id: "72ba57c7-f688-40a1-a0c6-f6ab80c37a6e", name: "Текущие", group: AccountValueGroup.Instant, format: new ErrorMaskValueFormat(errorMask), unit: ValueUnit.Empty, visual: new ParamVisualInfo(2), driverPropertyName: new[] {nameof(ElectroWaterMeterV16Driver.NetCurrentErrors)});
		errorGroup.AddChilds(currentErrors);
		ErrorParameters.Add(new ParamKindInfo(currentErrors, CurrentValueKind.ReadOnly));
		
		// Saved errors use the same mask and format but read NetSavedErrors.
		var savedErrors = new DriverPropertyParamDataInfo(id: "55ab412d-5fc3-4442-bf25-da65f4b54092", name: "Накопленные", group: AccountValueGroup.Instant, format: new ErrorMaskValueFormat(errorMask), unit: ValueUnit.Empty, visual: new ParamVisualInfo(2), driverPropertyName: new[] {nameof(ElectroWaterMeterV16Driver.NetSavedErrors)});
		errorGroup.AddChilds(savedErrors);
		ErrorParameters.Add(new ParamKindInfo(savedErrors, CurrentValueKind.ReadOnly));
	}
	/// <summary>
	/// Lazily yields all base parameters first and then the two error parameters, so the error
	/// parameters always come last.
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
	/// Parses the 32-bit word and reads each flag by bit position. Several bits collapse into one
	/// flag: for example, a word of 0x82, with bits 1 and 7 set, gives HardwareMalfunction and
	/// FlowMeter true and every other flag false.
	/// </summary>
	protected override Errors EncodeErrors (uint errorMask)
	{
		bool[] mask = Bitmask.Parse32(errorMask);
		return new Errors()
		{
			HardwareMalfunction = mask[BIT_FLASH] || mask[BIT_EEPROM] || mask[BIT_QUARTZ],
			LowBatteryVoltage = mask[BIT_BATTERY],
			Transceiver = mask[BIT_RADIO_UNIT],
			FlowMeter = mask[BIT_METAL_DETECTOR_1] || mask[BIT_METAL_DETECTOR_2],
			ConsumptionAboveThreshold = mask[BIT_HIGH_CONSUMPTION],
			ConsumptionBelowThreshold = mask[BIT_LOW_CONSUMPTION],
			ReverseFlow = mask[BIT_REVERSE_FLOW],
			MagnetDetector = mask[BIT_MAGNET_DETECTOR],
			Reset = mask[BIT_RAM],
		};
	}
	
	/// <summary>
	/// Returns the V16 driver, typed as the base ElectroWaterMeterDriver.
	/// </summary>
	public override ElectroWaterMeterDriver CreateDriver()
		=> CreateDriver<ElectroWaterMeterV16Driver>();
}
