/*
 * Enumerations used as one-byte device codes: Access for a forbidden or allowed flag, and Db for
 * database 1, 2 or the verification database (codes 0, 1, 2).
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        public enum Access
        {
            [Description("Запрещено")]
            Forbidden = 0,

            [Description("Разрешено")]
            Allowed = 1
        }
        /// <summary>
        /// Номер базы данных
        /// </summary>

        public enum Db
        {
            [Description("БД1")]
            Db1,
            [Description("БД2")]
            Db2,
            [Description("БДп")]
            DbP
        }
    }
}
