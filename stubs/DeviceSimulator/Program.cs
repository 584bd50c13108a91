// Stand-in for real hardware: this file starts the simulated devices of a line (see
// DeviceSimulator.cs) as a console program for the configurator to connect to over TCP.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Obbelix.Helpers;

namespace Obbelix.Stubs.DeviceSimulator
{
    public static class Program
    {
        private const string USAGE =
            "usage: DeviceSimulator [--port N] ADDRESS[:TYPE[:VERSION[:KIND]]] ...\n" +
            "  ADDRESS  device address 1..99999999\n" +
            "  TYPE     device type code (parameter 0; legacy register 0x246), default 312\n" +
            "  VERSION  PPP-HH.SSS-RR.MMMM (e.g. 312-01.002-03.0004), default: product = type, 01.001-00.0000\n" +
            "  KIND     iot (default), legacy, electro, gas\n" +
            "Listens on 127.0.0.1, port 4000 by default; Ctrl+C stops it.";

        public static int Main(string[] args)
        {
            var port = DeviceSimulator.DEFAULT_PORT;
            var devices = new List<SimulatedDevice>();

            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--port")
                        port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                    else
                        devices.Add(ParseDevice(args[i]));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(ex.Message);
                devices.Clear();
            }

            if (devices.Count == 0)
            {
                Console.Error.WriteLine(USAGE);
                return 1;
            }

            using (var simulator = new DeviceSimulator(port, devices.ToArray()))
            using (var stop = new ManualResetEvent(false))
            {
                simulator.Start();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };

                Console.WriteLine("Listening on 127.0.0.1:{0}", simulator.Port);
                foreach (var device in devices)
                    Console.WriteLine("  {0:D8}  type {1}  version {2}  {3}", device.Address, device.Type, device.Version, device.Kind);

                stop.WaitOne();
            }

            return 0;
        }

        private static SimulatedDevice ParseDevice(string text)
        {
            var parts = text.Split(':');
            var address = uint.Parse(parts[0], CultureInfo.InvariantCulture);
            var type = parts.Length > 1 && parts[1].Length > 0 ? ushort.Parse(parts[1], CultureInfo.InvariantCulture) : (ushort)312;

            VersionInfo version = null;
            if (parts.Length > 2 && parts[2].Length > 0)
            {
                version = VersionInfo.Parse(parts[2]);
                if (version == null)
                    throw new FormatException("bad version: " + parts[2]);
            }

            var kind = DeviceKind.Iot;
            if (parts.Length > 3 && parts[3].Length > 0)
            {
                switch (parts[3].ToLowerInvariant())
                {
                    case "iot": kind = DeviceKind.Iot; break;
                    case "legacy": kind = DeviceKind.Legacy; break;
                    case "electro": kind = DeviceKind.ElectroMeter; break;
                    case "gas": kind = DeviceKind.GasMeter; break;
                    default: throw new FormatException("bad kind: " + parts[3]);
                }
            }

            return new SimulatedDevice(address, type, version, kind);
        }
    }
}
