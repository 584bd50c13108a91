/*
 * Models the HTM_50 and HTM_54 building heat meters by extending the flat-meter model with
 * pressure, return-pipe volume, mass, lost-water and ultrasonic-amplitude channels, plus a reverse
 * supply-volume channel that is shown only on some devices. During static identification,
 * ReadStaticDeviceInformation stores whether the device allows return flow in the property scope.
 * GetCurrentChannels later reads that flag back from Storage to decide whether the reverse channel
 * is included. The error mask and the error-event list add the same ten codes on top of the base
 * lists. HouseParams builds every house channel once, in its static constructor, and all instances
 * share them.
 */
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base
{
    /// <summary>
    /// Base model for the building (house) ultrasonic heat meters HTM_50 and HTM_54: the flat base
    /// plus the reverse, return-pipe, pressure and mass channels of GenericHouseHeatMeterDriver.
    /// </summary>
    public abstract class GenericHouseHeatMeterModel : GenericHeatMeterModel
    {
        /// <summary>
        /// Defaults to false, so the reverse supply-volume channel stays hidden unless the device
        /// reports that return flow is allowed.
        /// </summary>
        protected static readonly BoolPropertyDeviceInfo isReturnFlowAllowedProperty =
            new BoolPropertyDeviceInfo("9d1f3b5a-7c2e-4a08-b6d4-0e2a4c6e8f53", false);

        /// <summary>
        /// Hides the base Info with one that lists the HTM_50 and HTM_54 model infos and registers
        /// the return-flow property alongside them.
        /// </summary>
        public static readonly new ClassDeviceInfo Info =
            new ClassDeviceInfo(
                "4b9d1f3e-5a7c-4e28-9c06-8a2e4b6d0f71",
                Actual_HTM_Projects.HTM_50_HouseUltrasonicHeatMeterModel.Info,
                Actual_HTM_Projects.HTM_54_HouseUltrasonicHeatMeterModel.Info,
                isReturnFlowAllowedProperty);

        /// <summary>
        /// Reads the flat meter's static data, then whether return flow is allowed.
        /// </summary>
        protected internal static new void ReadStaticDeviceInformation(
            BaseDeviceModel context,
            PropertyDeviceInfoScope propertyScope)
        {
            // The base reads its flat-meter data into the same propertyScope first, so the
            // house-only flag is added on top of it rather than in place of it.
            GenericHeatMeterModel.ReadStaticDeviceInformation(context, propertyScope);

            // The context must be a PulsarDeviceModel; any other type makes the cast throw
            // InvalidCastException before anything is read.
            var device = (PulsarDeviceModel)context;
            var driver = device.CreateDriver<GenericHouseHeatMeterDriver>();
            device.DriverProcessing(
                () => MayThrow(
                    () =>
                    {
                        Log.Message(
                            "Чтение разрешения обратного потока устройства «{0}»...",
                            LoggerLevel.Main,
                            device);
                        // This is the value that GetCurrentChannels reads later through
                        // Storage.Get, so it decides whether HouseParams.ReverseVolumeChannel is
                        // offered.
                        propertyScope.Set(
                            isReturnFlowAllowedProperty,
                            driver.NetIsReturnFlowAllowed);
                    }));
        }

        protected GenericHouseHeatMeterModel(PropertyDeviceInfoStorage storage)
            : base(storage)
        {
            summaryInfo.IconName = "050";
        }

        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            // Routes the base request for a Pulsar driver to the house driver, so base code talks
            // to the device through GenericHouseHeatMeterDriver.
            return CreateDriver();
        }

        /// <summary>
        /// Declared with new, so it hides the base method rather than overriding it: callers
        /// holding a GenericHeatMeterModel reference reach the base CreateDriver, not this one.
        /// </summary>
        public new GenericHouseHeatMeterDriver CreateDriver()
        {
            return CreateDriver<GenericHouseHeatMeterDriver>();
        }

        /// <summary>
        /// House meters are ultrasonic.
        /// </summary>
        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Ultrasonic;
        }

        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            // Extends the base mask with codes 13, 14 and 20 to 27. IDictionary.Add throws if the
            // base already holds one of these keys. The same numbers are the codes used in
            // GetErrorEvents, so the two lists must be changed together.
            var errors = base.CreateErrorMask();
            errors.Add(13, "Высокий уровень акустического шума");
            errors.Add(14, "Низкий уровень ультразвука");
            errors.Add(20, "Ошибка баланса масс");
            errors.Add(21, "Ошибка баланса энергии");
            errors.Add(22, "Низкий расход расходомера 2");
            errors.Add(23, "Высокий расход расходомера 2");
            errors.Add(24, "Низкий расход расходомера 3");
            errors.Add(25, "Высокий расход расходомера 3");
            errors.Add(26, "Датчик давления подачи");
            errors.Add(27, "Датчик давления обратки");
            return errors;
        }

        protected override List<EventModel> GetErrorEvents()
        {
            var events = base.GetErrorEvents();
            // The codes match CreateErrorMask. The pressure-sensor codes 26 and 27 are Alarm and
            // the others Warning, and only code 14 carries an extra explanatory text.
            events.Add(EventModel.CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 13, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 14, CategoryKind.Warning, "Измерение расхода невозможно из-за помех в акустическом канале"));
            events.Add(EventModel.CreateError("Расходомер", "Ошибка баланса масс", 20, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Расходомер", "Ошибка баланса энергии", 21, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Расходомер", "Низкий расход расходомера 2", 22, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Расходомер", "Высокий расход расходомера 2", 23, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Расходомер", "Низкий расход расходомера 3", 24, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Расходомер", "Высокий расход расходомера 3", 25, CategoryKind.Warning));
            events.Add(EventModel.CreateError("Датчики", "Датчик давления подачи", 26, CategoryKind.Alarm));
            events.Add(EventModel.CreateError("Датчики", "Датчик давления обратки", 27, CategoryKind.Alarm));
            return events;
        }

        /// <summary>
        /// The flat channels, then the house channels; the reverse volume only when return flow is
        /// allowed.
        /// </summary>
        protected override IEnumerable<ParamKindInfo> GetCurrentChannels()
        {
            // The order is fixed: base channels first, then HouseParams.Channels, then the
            // optional reverse channel last.
            foreach (var channel in base.GetCurrentChannels())
                yield return channel;

            foreach (var channel in HouseParams.Channels)
                yield return channel;

            if (Storage.Get(isReturnFlowAllowedProperty))
                yield return HouseParams.ReverseVolumeChannel;
        }

        protected static class HouseParams
        {
            /// <summary>
            /// Filled only by the static constructor below, which passes this list to
            /// Params.AddChannel for every house channel except the reverse one.
            /// </summary>
            public static readonly List<ParamKindInfo> Channels = new List<ParamKindInfo>();

            /// <summary>
            /// Created with null where the other channels get Channels, so it stays out of that
            /// list and is reachable only through this field.
            /// </summary>
            public static readonly ParamKindInfo ReverseVolumeChannel;

            static HouseParams()
            {
                // One format shared by every volume and mass channel below, so masses in tons use
                // the same 3 and 0 to 99999.999 settings as volumes in cubic metres.
                var volume = new RealValueFormat(3, (0, 99999.999));
                var pressures = new ParamGroupInfo("2e4a6c8e-0b1d-4f35-a7c9-3d5f7b9d1e20", "Давления");
                var masses = new ParamGroupInfo("2e4a6c8e-0b1d-4f35-a7c9-3d5f7b9d1e21", "Массы");
                var service = new ParamGroupInfo("2e4a6c8e-0b1d-4f35-a7c9-3d5f7b9d1e22", "Служебные");

                // Placed in the base Params.VolumesGroup rather than in a house group, so it
                // appears next to the flat volume channels.
                ReverseVolumeChannel = Params.AddChannel(Params.VolumesGroup, null, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a01", "Объём подачи, реверсный", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHouseHeatMeterDriver.Channels.InputPipeReverseVolumeChannelInfo);
                Params.AddChannel(pressures, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a12", "Давление подачи", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.MegaPascal, GenericHouseHeatMeterDriver.Channels.InputPressureChannelInfo);
                Params.AddChannel(pressures, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a13", "Давление обратки", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.MegaPascal, GenericHouseHeatMeterDriver.Channels.OutputPressureChannelInfo);
                Params.AddChannel(Params.VolumesGroup, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a14", "Объём обратки", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHouseHeatMeterDriver.Channels.OutputPipeVolumeChannelInfo);
                Params.AddChannel(Params.VolumesGroup, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a15", "Объём потерянной воды", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, GenericHouseHeatMeterDriver.Channels.LostOrConsumedWaterVolumeChannelInfo);
                Params.AddChannel(masses, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a16", "Масса подачи", AccountValueGroup.Integral, volume, ValueUnit.Ton, GenericHouseHeatMeterDriver.Channels.InputPipeWeightChannelInfo);
                Params.AddChannel(masses, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a17", "Масса подачи, реверсная", AccountValueGroup.Integral, volume, ValueUnit.Ton, GenericHouseHeatMeterDriver.Channels.InputPipeReverseWeightChannelInfo);
                Params.AddChannel(masses, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a18", "Масса обратки", AccountValueGroup.Integral, volume, ValueUnit.Ton, GenericHouseHeatMeterDriver.Channels.ReturnPipeWeightChannelInfo);
                Params.AddChannel(masses, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a19", "Масса потерянной воды", AccountValueGroup.Integral, volume, ValueUnit.Ton, GenericHouseHeatMeterDriver.Channels.LostOrConsumedWaterWeightChannelInfo);
                // Stored in the service group with ValueUnit.Empty and an instant value, unlike
                // the integral volume and mass channels above.
                Params.AddChannel(service, Channels, "8c0e2a4c-6e1f-4b37-9d5b-7f9b1d3f5a20", "Амплитуда ультразвука", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Empty, GenericHouseHeatMeterDriver.Channels.UltrasonicAmplitude);
            }
        }
    }
}
