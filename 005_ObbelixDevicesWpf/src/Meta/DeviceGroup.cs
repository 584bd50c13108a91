/*
 * Lists the groups a device can belong to, from meters and counters to input and output channels
 * and modems.
 */
namespace Obbelix.Devices.Wpf.Meta
{
	/// <summary>
	/// Группа устройства.
	/// </summary>
	public enum DeviceGroup
	{
		Unknown,
		WaterMeter,
		HeatMeter,
		HeatMeterCalc,
		HeatCostAllocator,
		ElectroMeter,
		PulseCounter,
		DigitalInput,
		DigitalOutput,
		AnalogInput,
		AnalogOutput,
		GasMeter,
		GasDetector,
		UspdController,
		GsmModem,
		FlowMeter,
		WaterMeterModule,
	}
}
