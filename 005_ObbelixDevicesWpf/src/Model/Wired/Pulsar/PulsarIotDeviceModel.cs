/*
 * Describes Pulsar devices of the IoT generation. The constructor needs a version and a complex
 * name already placed in the property storage. The static Info tree lists the child device models
 * plus the two properties that identification must fill. The nested node fills those properties by
 * talking to the device through a PulsarIotDeviceDriver, and it reads the version only after the
 * legacy InfoProperty shows an IoT generation.
 */
using System;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectromagneticFlowMeter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.GsmDin3kModem;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Modem4G2G;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
    /// <summary>
    /// Устройства нового поколения
    /// </summary>
    public abstract class PulsarIotDeviceModel : PulsarDeviceModel
    {
        /// <summary>
        /// Identification must have stored VersionProperty before construction; without it the
        /// object cannot be built and the constructor throws InvalidOperationException.
        /// </summary>
        protected internal PulsarIotDeviceModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
            Version = storage[VersionProperty] as VersionInfo;
            if (Version == null)
                throw new InvalidOperationException("version not found");

            // The version and the name are copied into the inherited summaryInfo so that it
            // matches the model's own properties.
            summaryInfo.Version = Version;
            FriendlyComplexName = summaryInfo.FriendlyComplexName = TypeValueStorageHelper.Get<PropertyDeviceInfo, string>(storage, FriendlyComplexNameProperty);
        }

        public VersionInfo Version { get; private set; }
        public string FriendlyComplexName { get; }

        /// <summary>
        /// Every driver the base class asks for is an IoT driver.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            return CreateDriver();
        }

        public PulsarIotDeviceDriver CreateDriver()
        {
            return CreateDriver<PulsarIotDeviceDriver>();
        }

        protected static readonly VersionInfoPropertyDeviceInfo VersionProperty = new VersionInfoPropertyDeviceInfo("d7790755-a226-42a2-b8cb-d4cdf0bf0618");
        protected static readonly StringPropertyDeviceInfo FriendlyComplexNameProperty = new StringPropertyDeviceInfo("778d17c7-2749-4a86-8768-b10b803a8e0c");

        /// <summary>
        /// The children are the concrete IoT device models. The two properties are the values that
        /// this node's IdentifyProperty and IdentifyDevice write.
        /// </summary>
        public static readonly ClassDeviceInfo Info = new PrivateDeviceInfoNode("e54eb7d6-9dd6-4293-8b2c-af519a1f83bb",
            ElectroMeterModel.Info,
            ElectroWaterMeterModel.Info,
            GenericWaterMeterModel.Info,
            HeatMeterModel.Info,
            GenericHeatMeterModel.Info,
            GasMeterModel.Info,
            GasMeterSmartModel.Info,
            HeatMeterCalcModel.Info,
            GsmDin3kModemModel.Info,
            WHM_62_ElectromagneticFlowMeterModel.Info,
            WaterMeterModuleModel.Info,
            Modem4G2GModel.Info,
            PulseCounterModel.Info,
            VersionProperty,
            FriendlyComplexNameProperty);

        /// <summary>
        /// Используется для определения параметров устройства
        /// </summary>
        private sealed class PrivateDeviceInfoNode : ClassDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateDeviceInfoNode(string name, params BaseDeviceInfo[] childs) : base(name, childs)
            {

            }

            /// <summary>
            /// Reads NetInfo inside DriverProcessing and stores its complex name in propertyScope.
            /// Both outcomes return null, so a caller learns of success only through
            /// FriendlyComplexNameProperty appearing in the scope.
            /// </summary>
            IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                var device = (PulsarDeviceModel)context;
                var driver = device.CreateDriver<PulsarIotDeviceDriver>();

                Log.Message("Чтение идентификатора устройства «{0}»...", LoggerLevel.Waiting, device);

                string friendlyComplexName = null;
                device.DriverProcessing(() =>
                {
                    var info = driver.NetInfo;

                    // A null NetInfo leaves the name null, which takes the failure branch below.
                    friendlyComplexName = info?.GetComplexName();
                });

                if (friendlyComplexName == null)
                {
                    Log.Message("Не удалось определить тип прибора!", LoggerLevel.Error);
                    return null;
                }

                Log.Message("Успешно прочитан идентификатор", LoggerLevel.Message);
                TypeValueStorageHelper.Set(propertyScope, FriendlyComplexNameProperty, friendlyComplexName);

                return null;
            }

            /// <summary>
            /// Handles only VersionProperty. It needs the legacy InfoProperty first; when that is
            /// missing, the method returns a feedback naming that property instead of a value.
            /// </summary>
            IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                if (property != VersionProperty)
                    throw new NotSupportedException();

                var info = propertyScope[PulsarLegacyDeviceModel.InfoProperty] as PulsarDeviceDriver.DeviceInfo;
                if (info == null)
                    return new PropertyIdentifyPropertyFeedback(PulsarLegacyDeviceModel.InfoProperty);

                var device = (PulsarDeviceModel)context;
                var driver = device.CreateDriver<PulsarIotDeviceDriver>();

                Log.Message("Чтение версии устройства «{0}»...", LoggerLevel.Waiting, device);

                // Only the Iot generation is asked for NetVersion; any other generation logs an
                // error and yields null.
                switch (info.Generation)
                {
                    case PulsarDeviceDriver.GenerationType.Iot:
                        {
                            // Stays null if the device reports no version, so the caller gets null
                            // instead of a success feedback.
                            IdentifyPropertyFeedback feedback = null;
                            device.DriverProcessing(() =>
                            {
                                var version = driver.NetVersion;

                                if (version == null)
                                {
                                    Log.Message("Не удалось определить версию ПО!", LoggerLevel.Error);
                                    return;
                                }

                                feedback = new SuccessIdentifyPropertyFeedback(version);

                                Log.Message("Успешно прочитана версия ПО «{0}»", LoggerLevel.Message, version);
                            });

                            return feedback;
                        }
                    default:
                        {
                            Log.Message("Не возможно определить версию ПО, устройство не является поколением IoT", LoggerLevel.Error);

                            return null;
                        }
                }
            }
        }
    }
}
