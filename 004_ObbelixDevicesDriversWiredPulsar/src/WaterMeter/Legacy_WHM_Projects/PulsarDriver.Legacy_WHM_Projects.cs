/*
 * Water-meter drivers built on the IoT driver. The abstract base shares the volume and consumption
 * channel descriptors and the error and battery-voltage parameters, and leaves the flow thresholds
 * and the M-Bus address to each hardware variant. V16 and V32 read the same thresholds from
 * different parameter numbers (0x0125/0x0126 against 0x0122/0x0123).
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects
{
	using System;

	using Helpers;

	public abstract class ElectroWaterMeterDriver : PulsarIotDeviceDriver
	{
		public static readonly PulsarDeviceDriver.ChannelInfo VolumeChannelInfo = new PulsarDeviceDriver.ChannelInfo<Single>(0x00);

		public static readonly PulsarDeviceDriver.ChannelInfo ConsumptionChannelInfo = new PulsarDeviceDriver.ChannelInfo<Single>(0x01);

		public uint NetCurrentErrors
			=> NetReadParameter<UInt32>(0x0010);

		/// <summary>
		/// Saved errors can be written back, unlike the read-only current errors.
		/// </summary>
		public uint NetSavedErrors
		{
			get => NetReadParameter<UInt32>(0x0011);
			set => NetWriteParameter(0x0011, value);
		}

		public abstract float NetMinimumFlowControlThreshold { get; set; }

		public abstract float NetMaximumFlowControlThreshold { get; set; }

		public uint NetBatteryVoltage
			=> NetReadParameter<UInt32>(0x0040);

		public abstract byte NetMBusAddress { get; set; }
	}

	public sealed class ElectroWaterMeterV16Driver : ElectroWaterMeterDriver
	{
		public override float NetMinimumFlowControlThreshold
		{
			get => NetReadParameter<Single>(0x0125);
			set => NetWriteParameter(0x0125, value);
		}

		public override float NetMaximumFlowControlThreshold
		{
			get => NetReadParameter<Single>(0x0126);
			set => NetWriteParameter(0x0126, value);
		}

		public override byte NetMBusAddress
		{
			get => this.NetReadParameter<byte>(0x0109);
			set => this.NetWriteParameter(0x0109, value);
		}
	}

	public sealed class ElectroWaterMeterV32Driver : ElectroWaterMeterDriver
	{
		public override float NetMinimumFlowControlThreshold
		{
			get => NetReadParameter<Single>(0x0122);
			set => NetWriteParameter(0x0122, value);
		}

		public override float NetMaximumFlowControlThreshold
		{
			get => NetReadParameter<Single>(0x0123);
			set => NetWriteParameter(0x0123, value);
		}

		/// <summary>
		/// V32 has no M-Bus address: both accessors throw NotSupportedException, so callers must
		/// not assume every ElectroWaterMeterDriver supports it.
		/// </summary>
		public override byte NetMBusAddress
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}
	}
}
