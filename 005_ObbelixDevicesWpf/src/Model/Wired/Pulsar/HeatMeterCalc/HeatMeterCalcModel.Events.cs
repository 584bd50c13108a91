/*
 * Supplies the heat meter calculator's event journal catalogue by overriding GetEvents from the
 * Pulsar base model, building the whole list in one collection initializer. Each entry pairs a
 * group, a text, a numeric code and a severity. Error entries fall into the device range 0–4 and
 * two sensor blocks, 32–63 and 64–95; codes 5–31, 53–59 and 85–91 have no entry. The second sensor
 * block repeats the first block's texts and severities with every code raised by 32. Because of
 * that, texts are not unique, and only the code tells two such entries apart.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param.Tasks;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed partial class HeatMeterCalcModel : PulsarIotDeviceModel, IPulsarSerialResponsible, IVisualParamProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// This method builds the device's journal catalogue and returns a new list on each call,
        /// so changing the returned list does not affect later calls. The single events at 59653
        /// and 59904 to 59907 use codes far above the error range. They pass null in the fourth
        /// argument and are all informational, while the error entries carry their own code and
        /// severity. Keep the grouping strings "Прибор" and "Датчики" exactly as they are, because
        /// every entry in a group uses the same literal.
        /// </summary>
        protected override List<EventModel> GetEvents()
        {
            // Entries come in this order: singles, device errors, then sensor errors by rising
            // code. Each pipe takes seven consecutive codes in a fixed order: power, flow below,
            // flow above, temperature below, temperature above, pressure below, pressure above. A
            // code is therefore 32 + 7 × (pipe − 1) + position, so pressure above on pipe 2 is 32
            // + 7 + 6 = 45, and 45 + 32 = 77 in the second block. Power, flow above and both
            // temperature limits are Alarm; the rest are Warning. The four summary entries follow
            // at 60–63 (92–95), two Alarm then two Warning.
            return new List<EventModel>
            {
                // Прибор
                EventModel.CreateSingle("Прибор", "Запись даты и времени", 59653, null, CategoryKind.Info),
                EventModel.CreateSingle("Прибор", "Сброс микроконтроллера", 59904, null, CategoryKind.Info),
                EventModel.CreateSingle("Прибор", "Восстановление данных в ОЗУ", 59905, null, CategoryKind.Info),
                EventModel.CreateSingle("Прибор", "Обнуление данных в ОЗУ", 59906, null, CategoryKind.Info),
                EventModel.CreateSingle("Прибор", "Сброс накопительных ошибок", 59907, null, CategoryKind.Info),
                EventModel.CreateError("Прибор", "Сброс ОЗУ", 0, CategoryKind.Alarm),
                EventModel.CreateError("Прибор", "Отсутствует внешнее питание", 1, CategoryKind.Warning),
                EventModel.CreateError("Прибор", "Низкий уровень заряда батареи", 2, CategoryKind.Warning),
                EventModel.CreateError("Прибор", "Ошибка чтения/записи EEPROM", 3, CategoryKind.Alarm),
                EventModel.CreateError("Прибор", "Ошибка восстановления данных из кэша при отключении режима поверки", 4, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Отсутствует питание расходомера на трубе 1", 32, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 1 меньше минимума", 33, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 1 больше максимума", 34, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 1 меньше минимума", 35, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 1 больше максимума", 36, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Давление в трубе 1 меньше минимума", 37, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Давление в трубе 1 больше максимума", 38, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Отсутствует питание расходомера на трубе 2", 39, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 2 меньше минимума", 40, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 2 больше максимума", 41, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 2 меньше минимума", 42, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 2 больше максимума", 43, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Давление в трубе 2 меньше минимума", 44, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Давление в трубе 2 больше максимума", 45, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Отсутствует питание расходомера на трубе 3", 46, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 3 меньше минимума", 47, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 3 больше максимума", 48, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 3 меньше минимума", 49, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 3 больше максимума", 50, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Давление в трубе 3 меньше минимума", 51, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Давление в трубе 3 больше максимума", 52, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Разность температур подачи/обратки меньше минимума", 60, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Небаланс масс подачи/обратки больше максимума", 61, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Тепловая энергия отопления меньше нуля", 62, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Тепловая энергия ГВС меньше нуля", 63, CategoryKind.Warning),

                EventModel.CreateError("Датчики", "Отсутствует питание расходомера на трубе 1", 64, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 1 меньше минимума", 65, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 1 больше максимума", 66, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 1 меньше минимума", 67, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 1 больше максимума", 68, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Давление в трубе 1 меньше минимума", 69, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Давление в трубе 1 больше максимума", 70, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Отсутствует питание расходомера на трубе 2", 71, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 2 меньше минимума", 72, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 2 больше максимума", 73, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 2 меньше минимума", 74, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 2 больше максимума", 75, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Давление в трубе 2 меньше минимума", 76, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Давление в трубе 2 больше максимума", 77, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Отсутствует питание расходомера на трубе 3", 78, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 3 меньше минимума", 79, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Объёмный расход по трубе 3 больше максимума", 80, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 3 меньше минимума", 81, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Температура в трубе 3 больше максимума", 82, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Давление в трубе 3 меньше минимума", 83, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Давление в трубе 3 больше максимума", 84, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Разность температур подачи/обратки меньше минимума", 92, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Небаланс масс подачи/обратки больше максимума", 93, CategoryKind.Alarm),
                EventModel.CreateError("Датчики", "Тепловая энергия отопления меньше нуля", 94, CategoryKind.Warning),
                EventModel.CreateError("Датчики", "Тепловая энергия ГВС меньше нуля", 95, CategoryKind.Warning)
            };
        }
    }
}
