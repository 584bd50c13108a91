/*
 * Abstract base for parameter groups, with no members of its own.
 */
namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>Группа параметров.</summary>
    public abstract class ValueGroup
    {
        protected ValueGroup()
        {
        }
    }
}
