/*
 * Declares a contract that exposes a read-only unsigned 32-bit serial number.
 */
using System;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
	internal interface IPulsarSerialResponsible
	{
		UInt32 SerialNumber { get; }
	}
}
