/*
 * Self-typed copy contract: T must itself implement ICopyTo<T>, so CopyTo targets the same kind.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public interface ICopyTo<T>
        where T : ICopyTo<T>
    {
        void CopyTo(T target);
    }
}
