// Stands in for the tainicom.TreeViewEx control library (not served by any package registry):
// only the members Obbelix.Software.DeviceAdjuster calls.
namespace tainicom.TreeViewEx
{
    /// <summary>
    /// A tree item's data that can remove itself when the user presses Delete.
    /// </summary>
    public interface IRemoveableDataContext
    {
        /// <summary>
        /// Asks the data to remove itself; returns whether it was removed.
        /// </summary>
        bool RemoveRequest();
    }
}
