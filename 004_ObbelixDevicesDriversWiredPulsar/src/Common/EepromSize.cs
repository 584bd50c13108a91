/*
 * Six size codes with no explicit values, so K16 is 0 and K512 is 5.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.Common
{
    public enum EepromSize
    {
        K16,
        K32,
        K64,
        K128,
        K256,
        K512
    }
}
