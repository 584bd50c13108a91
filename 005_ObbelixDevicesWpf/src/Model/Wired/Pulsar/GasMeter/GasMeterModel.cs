/*
 * Describes a gas meter model that adds firmware-dependent parameter channels and journal events,
 * and a factory node that identifies the device over a driver. Identification first needs a known
 * version whose product is 51. It then reads the serial number, network address, flow control
 * lower limit and passport version through a membrane gas meter driver, inside the model's driver
 * processing, and stores each value in the property scope. SpecificParams builds its channel list
 * once, in its static constructor, and the version-specific parameter method reuses that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter
{
    public class GasMeterModel : GasMeterModelBase
	{
		internal GasMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
		}

        /// <summary>
        /// The substitution channels are yielded only when the first firmware flag is set;
        /// otherwise the sequence is empty.
        /// </summary>
        protected override IEnumerable<ParamKindInfo> GetVersionSpecificParams()
        {
			if (IsSoftwareYoungerJanuary2024)
            {
				foreach (var pki in SpecificParams.SubstitutionChannels)
				{
					yield return pki;
				}
			}
		}

        /// <summary>
        /// The two events are gated by separate flags and checked independently, so a device can
        /// yield none, one or both: code 500 for the first flag and 39086 for the second.
        /// </summary>
        protected override IEnumerable<EventModel> GetVersionSpecificEvents()
        {
			if (IsSoftwareYoungerJanuary2024)
			{
				yield return EventModel.CreateSingle
					(
						"Прибор",
						"Параметр изменён",
						500,
						"Опция использования подстановочного расхода",
						CategoryKind.Info,
						"У27"
					);
			}

			if (HasSoftware9Features)
            {
				yield return EventModel.CreateSingle
					(
						"Радиоканал",
						"Неудачный сеанс связи",
						39086,
						"Сервер не успел получить все данные",
						CategoryKind.Info,
						"У46"
					);
			}
        }

        /// <summary>
        /// The factory node is registered under this fixed name with the three properties that
        /// identification fills in.
        /// </summary>
        public new static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("d6b23ac46e3944adb4cd8deab8eb63d2", serialNumberProperty, meterSizeProperty, versionInPassportProperty);

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs) : base(name, childs)
            {
            }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
                => new GasMeterModel(storage);

            /// <summary>
            /// Returns property feedback asking for the version while it is still unknown. Returns
            /// null for any product other than 51, and also null when driver processing returns a
            /// non-null result.
            /// </summary>
            IdentifyDeviceFeedback? IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                if (!(propertyScope[PulsarIotDeviceModel.VersionProperty] is VersionInfo version))
                    return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);
                if (version.Product != 51)
                    return null;
                // The cast requires the context to be a PulsarDeviceModel; any other model type
                // throws InvalidCastException here.
                var model = (PulsarDeviceModel)context;
                var driver = model.CreateDriver<MembraneGasMeterDriver>();
                // The reads run in the listed order inside DriverProcessing, whose return value is
                // checked below to decide success.
                var result = model.DriverProcessing(() =>
                {
                    Log.Message($"Чтение серийного номера устройства «{model}»...", LoggerLevel.Debug);
                    var serialNumber = driver.NetSerialNumber;
                    Log.Message($"Успешно прочитан серийный номер «{serialNumber}»", LoggerLevel.Info);
                    propertyScope.Set(serialNumberProperty, serialNumber);
                    Log.Message($"Чтение сетевого адреса устройства «{model}»...", LoggerLevel.Debug);
                    var address = driver.NetAddress;
                    Log.Message($"Успешно прочитан сетевой адрес «{address}»", LoggerLevel.Info);
                    propertyScope.Set(PulsarDeviceModel.AddressProperty, address);
                    Log.Message($"Чтение нижнего порога контроля расхода устройства «{model}»...", LoggerLevel.Debug);
                    var flowControlLowerLimit = driver.NetFlowControlLowerLimit;
                    Log.Message($"Нижний порог контроля расхода успешно прочитан", LoggerLevel.Debug);
                    // The meter size is the lower limit times 100 with a G prefix, so a limit of 4
                    // is stored as G400.
                    propertyScope.Set(meterSizeProperty, $"G{flowControlLowerLimit * 100f}");
                    Log.Message($"Чтение версии прошивки устройства «{model}»...", LoggerLevel.Debug);
                    var versionInPassport = driver.NetVersionInPassport;
                    Log.Message($"Версия прошивки успешно прочитана", LoggerLevel.Debug);
                    propertyScope.Set(versionInPassportProperty, versionInPassport);
                });
                
                
                // Only a null result from DriverProcessing counts as success and yields the Info
                // node.
                if (result == null)
                    return new SuccessIdentifyDeviceFeedback(Info);
                else
                    return null;                
            }

            IdentifyPropertyFeedback? IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // Identification of single properties is not supported, so any caller reaching
                // this member gets NotSupportedException.
                throw new NotSupportedException();
            }

        }

        /// <summary>
        /// Holds channel definitions that are added only for particular firmware versions.
        /// </summary>
        protected static class SpecificParams
        {
            internal static readonly IList<ParamKindInfo> SubstitutionChannels;

            static SpecificParams()
            {
                SubstitutionChannels = new List<ParamKindInfo>();

                // Each mask entry's key is a bit index turned into a single-bit flag, so key 3
                // becomes 8 and key 31 becomes 0x80000000.
                var maskValues = GasMeterModelBase.ChangedSettingsMask.ToDictionary(em => 1UL << em.Key, em => em.Value);

                // The settings-change channel formats its value with the bit-flag dictionary
                // above, a text for when no flag is set, and a comma separator.
                var changedSettings = new PulsarDeviceModel.ChannelParamDataInfo(
                        "da872648-4cf0-493e-eefd-d962fe7924b3",
                        "Изменения настроек",
                        AccountValueGroup.Interval,
                        new MaskValueFormat(maskValues, "не изменялись", ","),
                        ValueUnit.Empty,
                        new ParamVisualInfo(4.2, null),
                        MembraneGasMeterDriver.ChangedSettingsChannelInfo
                    );

                // The channel is registered as read-only, so its value can be shown but not
                // written back.
                SubstitutionChannels.Add(new ParamKindInfo(changedSettings, CurrentValueKind.ReadOnly));
            }
        }
    }
}
