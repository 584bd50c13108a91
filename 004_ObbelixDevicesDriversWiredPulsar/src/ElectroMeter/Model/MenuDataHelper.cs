/*
 * Extension helpers that copy and compare the Mask and Id of menu data, and move the Mask to and
 * from a driver.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
    public static class MenuDataHelper
    {
        public static void Assign(this IMenuData dest, IMenuData source)
        {
            dest.Mask = source.Mask;
            dest.Id = source.Id;
        }
        /// <summary>
        /// Only Mask passes through the driver; Id is left unchanged.
        /// </summary>
        public static void Read(this IMenuData dest, ElectroMeterDriver driver)
        {
            dest.Mask = driver.NetMenuAllowItemMask;
        }
        public static void Write(this IMenuData source, ElectroMeterDriver driver)
        {
            driver.NetMenuAllowItemMask = source.Mask;
        }
        public static bool EqualsBase(this IMenuData a, IMenuData b)
        {
            return a.Mask == b.Mask &&
                   a.Id == b.Id;
        }
        /// <summary>
        /// A call written as a.Equals(b) binds to the instance Equals(object) rather than this
        /// extension; call it as MenuDataHelper.Equals(a, b).
        /// </summary>
        public static bool Equals(this IMenuData a, IMenuData b)
        {
            return EqualsBase(a, b);
        }
    }
}
