/*
 * Recognises a connected Pulsar device as this pulse counter model and collects the values the
 * model is built from. IdentifyDevice first needs the version property. Without it, it returns a
 * feedback that asks for that property. With a product code other than 88 it returns null.
 * Otherwise it calls ReadStaticDeviceInformation and reports success with Info. That helper works
 * through a driver on the device and writes the serial number, network address, channel count and
 * a composed model name into the property scope. CreateInternal builds the model from a property
 * storage, and the model's constructor reads serial number and channel count from that storage.
 */
using System;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.PulseCounter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter
{
	public partial class PulseCounterModel
	{
		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs)
				: base(id, childs)
			{
			}

			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
			{
				return new PulseCounterModel(storage);
			}

			public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				var version = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
				// A missing version means the property has not been read yet, so the feedback
				// names the property the caller must supply before identification can continue.
				if (version == null)
					return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

				// Null tells the caller this node does not match the device, which differs from
				// the request-for-property feedback above.
				if (version.Product != 88)
					return null;

				ReadStaticDeviceInformation(context, propertyScope);

				return new SuccessIdentifyDeviceFeedback(Info);
			}

			public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				// Identification of single properties is not offered by this node; every call
				// throws.
				throw new NotSupportedException();
			}

			private static void ReadStaticDeviceInformation(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				// The cast requires the context to be a PulsarDeviceModel; any other model type
				// throws InvalidCastException here.
				var device = (PulsarDeviceModel)context;
				var driver = device.CreateDriver<PulseCounterDriver>();
				device.DriverProcessing(() =>
				{
					Log.Message("Чтение заводского номера устройства «{0}»...", LoggerLevel.Debug, device);
					var serialNumber = driver.NetSerialNumber;
					Log.Message("Успешно прочитан заводской номер «{0}»", LoggerLevel.Info, serialNumber);

					// A zero serial number is replaced with the driver's Address, so the stored
					// serial is nonzero whenever that address is.
					if (serialNumber == 0)
						serialNumber = driver.Address;

					TypeValueStorageHelper.Set(propertyScope, serialNumberProperty, serialNumber);
					TypeValueStorageHelper.Set(propertyScope, PulsarDeviceModel.AddressProperty, driver.NetAddress);

					Log.Message("Уточнение модификации счетчика импульсов - регистратора", LoggerLevel.Info);
					string modelString = null;
					// C3 is the fallback kept when the version cannot be read or its modification
					// digit is unknown.
					ChannelsCount channelsCount = ChannelsCount.C3;
					VersionInfo version = driver.NetVersion;
					if (version != null)
					{
						string channelCountString;
						// Only the last digit of the modification, padded to four digits, selects
						// the variant: 21 becomes "0021", its last digit is '1', so the result is
						// 6K and C6, while 30 becomes "0030" and gives 3K and C3.
						switch(version.Modification.ToString("0000").Last())
						{
							case '0':
								channelCountString = " 3K";
								channelsCount = ChannelsCount.C3;
								break;
							case '1':
								channelCountString = " 6K";
								channelsCount = ChannelsCount.C6;
								break;
							default:
								channelCountString = " ?K";
								channelsCount = ChannelsCount.C3;
								break;
						}

						string hardwareString;
						// The hardware number is padded to two digits and only its last digit
						// counts: 12 becomes "12", whose '2' gives NBIoT, and 5 becomes "05",
						// whose '5' gives " ?".
						switch (version.Hardware.ToString("00").Last())
						{
							case '1':
								hardwareString = " GSM";
								break;
							case '2':
								hardwareString = " NBIoT";
								break;
							default:
								hardwareString = " ?";
								break;
						}

						modelString = "Счётчик импульсов - регистратор " + channelCountString + " " + hardwareString;
					}

					// The channel count is written even when the version could not be read, so the
					// model always finds a value here, C3 by default.
					TypeValueStorageHelper.Set(propertyScope, channelsCountProperty, channelsCount);

					// The friendly name is set only when the version was read; otherwise the scope
					// keeps whatever name it already had.
					if (modelString == null)
					{
						Log.Message("Не удалось уточнить модификацию прибора", LoggerLevel.Error);
					}
					else
					{
						Log.Message("Модификация прибора уточнена", LoggerLevel.Info);
						TypeValueStorageHelper.Set(propertyScope, PulsarIotDeviceModel.FriendlyComplexNameProperty, modelString);
					}
				});
			}
		}
	}
}
