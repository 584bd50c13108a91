/*
 * View model for one month of the legacy special-days year: it builds one SpecialDayModel per day,
 * numbered from 1, taking the count and display name from the month kind.
 */
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model;
using Obbelix.Helpers;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    public sealed class SpecialMonthModel : BaseViewModel<SpecialYearModel>
    {
        public string MonthName { get; private set; }
        public SpecialDayModel[] Days { get; private set; }
        public MonthKind Kind { get; private set; }
        public SpecialMonthModel(SpecialYearModel parent, MonthKind kind)
            : base(parent)
        {
            Kind = kind;
            MonthName = StringHelper.UpperFirstChar(Kind.GetFriendlyName());
            // The array index is the day number minus one, which SpecialYearModel relies on when
            // it looks days up.
            Days = new SpecialDayModel[Kind.GetDayCount()];
            for (int i = 0; i < Days.Length; i++)
                Days[i] = new SpecialDayModel(this, i + 1);
        }
    }
}
