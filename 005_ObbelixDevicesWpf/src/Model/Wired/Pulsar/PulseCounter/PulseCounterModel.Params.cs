/*
 * Declares the parameter catalogue that PulseCounterModel.ParamSet exposes, split into four static
 * lists. The C3 lists hold entries that every variant has, and the C6 lists hold only the extra
 * entries for channels 4 to 6. The model yields the C3 lists always and appends the C6 lists when
 * the device has six channels. The static constructor builds each parameter description once,
 * attaches some of them to UI groups, and appends a ParamKindInfo for each kind of value (current
 * read-only, current read-write, or an archive) to the matching list. Serial number handling is
 * special: its ParamKindInfo instance is kept in SerialNumberParameter so the model can recognise
 * the task that reads it.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.PulseCounter;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter
{
	public partial class PulseCounterModel
	{
		protected static class Params
		{
			/// <summary>
			/// Pulse channels 1 to 3 each contribute four entries (current value plus hourly, daily
			/// and monthly archives), followed by the normal-operation timer: 3 × 4 + 1 = 13
			/// entries.
			/// </summary>
			public static List<ParamKindInfo> ChannelsC3 = new List<ParamKindInfo>();
			/// <summary>
			/// Only channels 4 to 6, four entries each, 12 entries in total, which the model adds
			/// on top of ChannelsC3 for six-channel devices.
			/// </summary>
			public static List<ParamKindInfo> ChannelsC6 = new List<ParamKindInfo>();
			/// <summary>
			/// Serial number, battery voltage, three duration timers, the two pulse-length settings
			/// and the pulse weights of channels 1 to 3: 10 entries.
			/// </summary>
			public static List<ParamKindInfo> ParametersC3 = new List<ParamKindInfo>();
			/// <summary>
			/// Pulse weights of channels 4 to 6 only: 3 entries.
			/// </summary>
			public static List<ParamKindInfo> ParametersC6 = new List<ParamKindInfo>();
			/// <summary>
			/// Assigned in the static constructor; ExecuteParamTask compares read tasks against
			/// this exact instance to answer them locally.
			/// </summary>
			public static readonly ParamKindInfo SerialNumberParameter;
			/// <summary>
			/// As a field initializer this runs before the static constructor body, so the group
			/// already exists when the timers are added to it below.
			/// </summary>
			public static readonly ParamGroupInfo TimersGroup = new ParamGroupInfo(id: "295fece6-2302-4a5f-b0cd-882d97cc0c66", name: "Счётчики часов");
			
			static Params()
			{
				// Receives the six channel parameters regardless of the device variant; which of
				// them a model exposes is decided by the lists they go into.
				var channels = new ParamGroupInfo(id: "7b631240-6ad9-494e-86c4-e66ad8cff1da", name: "Каналы");

				// Every channel uses the same real-number range, from 0 up to the given maximum,
				// with no unit and the same visual weight.
				var pulseInput1Data = new ChannelParamDataInfo(
					id: "91a79052-57fe-434f-bf1f-b27329508eff",
					name: "Канал 1",
					group: AccountValueGroup.Integral,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(0), maximum: ValueData.FromReal(9.99999936e+08))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo (1),
					channel: PulseCounterDriver.Channel1ChannelInfo);
				channels.AddChilds(pulseInput1Data);
				ChannelsC3.Add(new ParamKindInfo(pulseInput1Data, CurrentValueKind.ReadOnly));
				// Archives are added right after the current value, so each channel's four entries
				// stay together in list order.
				AddArchives(pulseInput1Data, ChannelsC3);

				var pulseInput2Data = new ChannelParamDataInfo(
					id: "738081a3-a3a8-4dd6-9df0-b90551854921",
					name: "Канал 2",
					group: AccountValueGroup.Integral,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(0), maximum: ValueData.FromReal(9.99999936e+08))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(1),
					channel: PulseCounterDriver.Channel2ChannelInfo);
				channels.AddChilds(pulseInput2Data);
				ChannelsC3.Add(new ParamKindInfo(pulseInput2Data, CurrentValueKind.ReadOnly));
				AddArchives(pulseInput2Data, ChannelsC3);

				var pulseInput3Data = new ChannelParamDataInfo(
					id: "25c8cb1d-a94e-466c-af66-0e25b8942a40",
					name: "Канал 3",
					group: AccountValueGroup.Integral,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(0), maximum: ValueData.FromReal(9.99999936e+08))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(1),
					channel: PulseCounterDriver.Channel3ChannelInfo);
				channels.AddChilds(pulseInput3Data);
				ChannelsC3.Add(new ParamKindInfo(pulseInput3Data, CurrentValueKind.ReadOnly));
				AddArchives(pulseInput3Data, ChannelsC3);

				var pulseInput4Data = new ChannelParamDataInfo(
					id: "36d79bd4-4502-4919-b1fd-1c974e682ab3",
					name: "Канал 4",
					group: AccountValueGroup.Integral,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(0), maximum: ValueData.FromReal(9.99999936e+08))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(1),
					channel: PulseCounterDriver.Channel4ChannelInfo);
				channels.AddChilds(pulseInput4Data);
				// From channel 4 on, entries go to ChannelsC6 and are invisible on three-channel
				// devices.
				ChannelsC6.Add(new ParamKindInfo(pulseInput4Data, CurrentValueKind.ReadOnly));
				AddArchives(pulseInput4Data, ChannelsC6);

				var pulseInput5Data = new ChannelParamDataInfo(
					id: "0938500e-83fe-4171-894b-f26ceeefdc5d",
					name: "Канал 5",
					group: AccountValueGroup.Integral,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(0), maximum: ValueData.FromReal(9.99999936e+08))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(1),
					channel: PulseCounterDriver.Channel5ChannelInfo);
				channels.AddChilds(pulseInput5Data);
				ChannelsC6.Add(new ParamKindInfo(pulseInput5Data, CurrentValueKind.ReadOnly));
				AddArchives(pulseInput5Data, ChannelsC6);

				var pulseInput6Data = new ChannelParamDataInfo(
					id: "bf4968a1-be89-4989-8475-9689a64ebb60",
					name: "Канал 6",
					group: AccountValueGroup.Integral,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(0), maximum: ValueData.FromReal(9.99999936e+08))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(1),
					channel: PulseCounterDriver.Channel6ChannelInfo);
				channels.AddChilds(pulseInput6Data);
				ChannelsC6.Add(new ParamKindInfo(pulseInput6Data, CurrentValueKind.ReadOnly));
				AddArchives(pulseInput6Data, ChannelsC6);

				// The only channel-based timer; it is read from a driver channel like the pulse
				// inputs but gets no archives.
				var normalOperationDuration = new ChannelParamDataInfo(
					id: "f82b2e3b-fa86-4a10-be00-5c125f51c763",
					name: "Время нормальной работы",
					group: AccountValueGroup.Integral,
					format: UnsignedValueFormat.Default,
					unit: ValueUnit.Hour,
					visual: new ParamVisualInfo(2),
					channel: PulseCounterDriver.NormalOperationDurationChannelInfo);
				TimersGroup.AddChilds(normalOperationDuration);
				// Kept in the C3 list, so both variants expose it.
				ChannelsC3.Add(new ParamKindInfo(normalOperationDuration, CurrentValueKind.ReadOnly));

				// Has no channel or driver property. Its value comes only from the stored serial
				// through ExecuteParamTask.
				// Placed in the group shared by all Pulsar models, not in this model's own groups.
				var sn = PulsarDeviceModel.SharedSerialNumberData;
				SerialNumberParameter = new ParamKindInfo(sn, CurrentValueKind.ReadOnly);
				ParametersC3.Add(SerialNumberParameter);

				// Values of DriverPropertyParamDataInfo entries come from the driver property
				// named by driverPropertyName, so renaming a driver property means changing this
				// string too.
				var voltage = new DriverPropertyParamDataInfo(
					id: "7d36084d-37a7-4777-9ad7-91598ad8698b",
					name: "Напряжение батареи",
					group: AccountValueGroup.Instant,
					format: UnsignedValueFormat.Default,
					unit: ValueUnit.Millivolt,
					visual: new ParamVisualInfo(1.7),
					driverPropertyName: "NetBatteryVoltage"
					);
				// Voltage is not added to TimersGroup or any other group in this block; it appears
				// only through ParametersC3.
				ParametersC3.Add(new ParamKindInfo(voltage, CurrentValueKind.ReadOnly));

				var currentWorkModeTime = new DriverPropertyParamDataInfo(
					id: "f0df7d56-7246-46ee-8d4b-6ada7fa9fc0e",
					name: "Общее время работы",
					group: AccountValueGroup.Integral,
					format: new UnsignedValueFormat(format: "D"),
					unit: ValueUnit.Hour,
					visual: new ParamVisualInfo(1.7),
					driverPropertyName: "NetWorkingDuration"
					);
				TimersGroup.AddChilds(currentWorkModeTime);
				ParametersC3.Add(new ParamKindInfo(currentWorkModeTime, CurrentValueKind.ReadOnly));

				// Unlike the other hour counters this one is capped at 999999.
				var deviationRead = new DriverPropertyParamDataInfo(
					id: "9572696f-559a-4e58-b094-bffc6b89e06f",
					name: "Время работы с ошибками",
					group: AccountValueGroup.Integral,
					format: new UnsignedValueFormat(
						range: new ValueRange(minimum: ValueData.FromUnsigned(0), maximum: ValueData.FromUnsigned(999999)),
						format: "D"),
					unit: ValueUnit.Hour,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetWorkingDurationWithErrors"
					);
				TimersGroup.AddChilds(deviationRead);
				ParametersC3.Add(new ParamKindInfo(deviationRead, CurrentValueKind.ReadOnly));

				// Measured in seconds, whereas the other working-time counters use hours.
				var GsmGetWorkingDuration = new DriverPropertyParamDataInfo(
					id: "94f99951-59eb-4735-a9d7-6d4ea4bfdfc3",
					name: "Время работы 2G/NBIOT модуля",
					group: AccountValueGroup.Integral,
					format: new UnsignedValueFormat(format: "D"),
					unit: ValueUnit.Second,
					visual: new ParamVisualInfo(2.5),
					driverPropertyName: "NetGsmWorkingDuration"
					);
				TimersGroup.AddChilds(GsmGetWorkingDuration);
				ParametersC3.Add(new ParamKindInfo(GsmGetWorkingDuration, CurrentValueKind.ReadOnly));

				// Groups the writable pulse settings: the two minimum pulse lengths and all six
				// pulse weights.
				var TsPulse = new ParamGroupInfo(id: "7783efc8-293d-465c-856f-9c419549f284", name: "Импульсы");
				// Configuration entries use ReadWrite, so they can be written back to the device
				// as well as read; the accepted range starts at 1.
				var TsLPulse = new DriverPropertyParamDataInfo(
					id: "8ec38c5f-929f-49f5-a402-39c793eb0138",
					name: "Минимальная длительность\nнизкого уровня импульса",
					group: ConfigValueGroup.Default,
					format: new UnsignedValueFormat(
						range: new ValueRange(minimum: ValueData.FromUnsigned(1), maximum: ValueData.FromReal(65535)),
						format: "D"),
					unit: new ValueUnit("мС"),
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetMinDurationOfLowLevelPulse"
					);
				TsPulse.AddChilds(TsLPulse);
				ParametersC3.Add(new ParamKindInfo(TsLPulse, CurrentValueKind.ReadWrite));

				var THPulse = new DriverPropertyParamDataInfo(
					id: "d61108cf-e420-496e-bd1b-06ef0c805272",
					name: "Минимальная длительность\nвысокого уровня импульса",
					group: ConfigValueGroup.Default,
					format: new UnsignedValueFormat(
						range: new ValueRange(minimum: ValueData.FromUnsigned(1), maximum: ValueData.FromReal(65535)),
						format: "D"),
					unit: new ValueUnit("мС"),
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetMinDurationOfHighLevelPulse"
					);
				TsPulse.AddChilds(THPulse);
				ParametersC3.Add(new ParamKindInfo(THPulse, CurrentValueKind.ReadWrite));

				// Pulse weights accept real values from 1e-06 to 10000.
				var pulseInput1Value = new DriverPropertyParamDataInfo(
					id: "47123308-c44f-4b7d-9a3b-da585bfe25ec",
					name: "Вес импульса канала 1",
					group: ConfigValueGroup.Default,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(1e-06), maximum: ValueData.FromReal(10000))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetChannel1PulseWeight"
					);
				TsPulse.AddChilds(pulseInput1Value);
				ParametersC3.Add(new ParamKindInfo(pulseInput1Value, CurrentValueKind.ReadWrite));

				var pulseInput2Value = new DriverPropertyParamDataInfo(
					id: "2636ea81-abab-4d6b-89a7-d7dcddafbb29",
					name: "Вес импульса канала 2",
					group: ConfigValueGroup.Default,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(1e-06), maximum: ValueData.FromReal(10000))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetChannel2PulseWeight"
					);
				TsPulse.AddChilds(pulseInput2Value);
				ParametersC3.Add(new ParamKindInfo(pulseInput2Value, CurrentValueKind.ReadWrite));

				var pulseInput3Value = new DriverPropertyParamDataInfo(
					id: "8671e02f-234e-4eee-8eee-8cbed9442806",
					name: "Вес импульса канала 3",
					group: ConfigValueGroup.Default,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(1e-06), maximum: ValueData.FromReal(10000))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetChannel3PulseWeight"
					);
				TsPulse.AddChilds(pulseInput3Value);
				ParametersC3.Add(new ParamKindInfo(pulseInput3Value, CurrentValueKind.ReadWrite));

				var pulseInput4Value = new DriverPropertyParamDataInfo(
					id: "4211970b-e2cb-4303-bccf-9268ed20e234",
					name: "Вес импульса канала 4",
					group: ConfigValueGroup.Default,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(1e-06), maximum: ValueData.FromReal(10000))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetChannel4PulseWeight"
					);
				TsPulse.AddChilds(pulseInput4Value);
				// Weights 4 to 6 follow the same split as the channels and go to ParametersC6.
				ParametersC6.Add(new ParamKindInfo(pulseInput4Value, CurrentValueKind.ReadWrite));

				var pulseInput5Value = new DriverPropertyParamDataInfo(
					id: "9ad45683-78d3-45cb-988f-6bc2991b362d",
					name: "Вес импульса канала 5",
					group: ConfigValueGroup.Default,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(1e-06), maximum: ValueData.FromReal(10000))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetChannel5PulseWeight"
					);
				TsPulse.AddChilds(pulseInput5Value);
				ParametersC6.Add(new ParamKindInfo(pulseInput5Value, CurrentValueKind.ReadWrite));

				var pulseInput6Value = new DriverPropertyParamDataInfo(
					id: "72e483c4-2beb-45e3-8f7d-f4dfdaba9d5e",
					name: "Вес импульса канала 6",
					group: ConfigValueGroup.Default,
					format: new RealValueFormat(range: new ValueRange(minimum: ValueData.FromReal(1e-06), maximum: ValueData.FromReal(10000))),
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(2),
					driverPropertyName: "NetChannel6PulseWeight"
					);
				TsPulse.AddChilds(pulseInput6Value);
				ParametersC6.Add(new ParamKindInfo(pulseInput6Value, CurrentValueKind.ReadWrite));
			}

			/// <summary>
			/// Adds the hourly, daily and monthly archive kinds in that order for one parameter,
			/// three entries per call.
			/// </summary>
			private static void AddArchives(ParamDataInfo parameter, List<ParamKindInfo> target)
			{
				target.Add(new ParamKindInfo(parameter, ArchiveValueKind.Hour1));
				target.Add(new ParamKindInfo(parameter, ArchiveValueKind.Day1));
				target.Add(new ParamKindInfo(parameter, ArchiveValueKind.Month1));
			}
		}
	}
}
