using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    // ViewModel для секции журнала. Хранит заголовок, команды и коллекцию записей журнала
    public sealed class ParametrJournalSectionViewModel<TRecord> : BaseViewModel
        where TRecord : class, IParametrJournalRecord
    {
        // Флаг: применять ли фильтрацию по датам
        private bool isDateFilterEnabled;
        // Начало периода фильтрации
        private DateTime startDate;
        // Конец периода фильтрации
        private DateTime endDate;

        // Признак отображения пароля обычным текстом
        private bool isPasswordVisible;

        // Конструктор принимает заголовок секции и инициализирует коллекцию записей журнала
        public ParametrJournalSectionViewModel(string title)
        {
            // По умолчанию фильтрация по датам выключена, диапазон = последние 7 дней
            var now = DateTime.Now;
            // The default range runs from the start of the day seven days ago through today, and
            // both ends are inclusive.
            startDate = now.AddDays(-7).Date;
            endDate = now.Date;

            // Records must exist before the default view is taken over it, because the view and
            // its filter wrap this same collection.
            Records = new ObservableCollection<TRecord>();
            Title = title;
            CollapseAllCommand = new RelayCommand(CollapseAll);

            // Создаём представление над коллекцией записей
            RecordsView = CollectionViewSource.GetDefaultView(Records);

            // Устанавливаем фильтр для представления записей
            RecordsView.Filter = FilterRecord;
        }

        // Заголовок текущей секции журнала
        public string Title { get; }

        // Коллекция считанных записей журнала
        public ObservableCollection<TRecord> Records { get; }

        // Коллекция представления записей текущей секции с учётом фильтрации
        public ICollectionView RecordsView { get; }

        // Команда свёртывания всех записей текущей секции
        public ICommand CollapseAllCommand { get; }

        // Признак отображения пароля обычным текстом для текущей секции
        public bool IsPasswordVisible
        {
            get => isPasswordVisible;
            set
            {
                // Set returns false when the value is unchanged, so the extra PasswordMask
                // notification is skipped then.
                if (!Set(ref isPasswordVisible, value))
                    return;

                // Дополнительно уведомляем, что изменилось отображаемое значение маски
                DoPropertyChanged(nameof(PasswordMask));
            }
        }

        // Текст, отображаемый вместо пароля для текущей секции, если пароль скрыт
        public string PasswordMask => IsPasswordVisible ? null : "****";

        // Количество записей, соответствующих текущим фильтрам
        public int DisplayedRecordsCount => RecordsView.Cast<object>().Count();

        // Задаёт период фильтрации по датам и активность фильтра
        public void SetDateRange(bool isEnabled, DateTime startDate, DateTime endDate)
        {
            isDateFilterEnabled = isEnabled;
            // Only the date part is kept, so the whole end day passes the filter whatever the time
            // of day.
            this.startDate = startDate.Date;
            this.endDate = endDate.Date;

            // После изменения параметров фильтрации обновляем представление
            Refresh();
        }

        // Принудительно обновляет фильтрацию и количество отображаемых записей
        public void Refresh()
        {
            RecordsView.Refresh();
            // DisplayedRecordsCount is counted on every read and raises no change itself, so it
            // must be announced after each refresh.
            DoPropertyChanged(nameof(DisplayedRecordsCount));
        }

        // Сворачивает все расширенные секции в текущей коллекции записей журнала
        private void CollapseAll()
        {
            // Only RadioConfigurationReprogrammingRecord entries are collapsed; other record types
            // are left as they are.
            foreach (var record in Records.OfType<RadioConfigurationReprogrammingRecord>())
                record.IsExpanded = false;
        }

        // Метод фильтрации записей по датам
        private bool FilterRecord(object item)
        {
            // Если фильтр по датам выключен, то запись показываем всегда
            if (!isDateFilterEnabled)
                return true;

            // The cast holds because the view wraps Records, whose items are TRecord and so
            // implement IParametrJournalRecord.
            var record = (IParametrJournalRecord)item;

            var date = record.DateTime.Date;

            // If startDate is later than endDate, no record passes while the filter is on.
            return startDate <= date && date <= endDate;
        }
    }
}
