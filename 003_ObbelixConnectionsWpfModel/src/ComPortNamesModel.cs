using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Input;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Connections.Wpf.Model {
    /// <summary>
    /// Модель доступных COM-портов в системе
    /// </summary>
    public sealed class ComPortNamesModel : BaseViewModel {
        #region Constants
        /// <summary>
        /// Текст нет доступных портов
        /// </summary>
        public const string TEXT_NO_PORTS = "нет доступных портов";
        #endregion
        #region Fields
        /// <summary>
        /// Cписок найденных портов
        /// </summary>
        private string[] items;

        /// <summary>
        /// Выбранный элемент
        /// </summary>
        private string selectedItem;

        /// <summary>
        /// Заглушка для объекта или null - если заглушки нет
        /// </summary>
        private string emptyItem;

        /// <summary>
        /// Есть элементы или нет
        /// </summary>
        private bool isHasItems;

        /// <summary>
        /// Добавлять пустой элемент только если элементов нет
        /// </summary>
        private bool isAddEmptyItemIfSingle;
        #endregion
        #region Events
        /// <summary>
        /// Изменение выбранного элемента
        /// </summary>
        public event Action SelectedChanged;
        #endregion
        #region ICommand
        /// <summary>
        /// Обновить список
        /// </summary>
        public ICommand RefreshCommand {
            get; private set;
        }
        #endregion
        #region Data
        /// <summary>
        /// Выбранный элемент
        /// </summary>
        public string SelectedItem {
            get {
                return selectedItem;
            }
            set {
                if(selectedItem!=value) {
                    // Values absent from Items are turned into null rather than stored as given.
                    NormalizeSelected(value);
                }
            }
        }

        /// <summary>
        /// Выбран корректный элемент списка
        /// </summary>
        public bool IsSelectedItemValid {
            get {
                // With no placeholder (EmptyItem null), a null selection counts as invalid, since
                // null equals null.
                return SelectedItem!=EmptyItem;
            }
        }
        /// <summary>
        /// Есть элементы или нет
        /// </summary>
        public bool IsHasItems {
            get {
                return isHasItems;
            }
        }
        /// <summary>
        /// Массив всех возможных элементов
        /// </summary>
        public string[] Items {
            get {
                return items;
            }
        }
        /// <summary>
        /// Заглушка для объекта или null - если заглушки нет
        /// </summary>
        public string EmptyItem {
            get {
                return emptyItem;
            }
            set {
                if(emptyItem==value) {
                    return; 
                }
                emptyItem=value;
                // Changing the placeholder rebuilds the list so it is inserted or removed
                // immediately.
                Refresh();
            }
        }
        /// <summary>
        /// Добавлять пустой элемент только если элементов нет
        /// </summary>
        public bool IsAddEmptyItemIfSingle {
            get {
                return isAddEmptyItemIfSingle;
            }
            set {
                if(isAddEmptyItemIfSingle==value) {
                    return;
                }
                isAddEmptyItemIfSingle=value;
                // Rebuilding is needed because this flag decides whether the placeholder is
                // inserted.
                Refresh();
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Инициализатор
        /// </summary>
        public ComPortNamesModel() {
            RefreshCommand=new RelayCommand(Refresh);
            items=new string[0];
            Refresh();
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Обновить список
        /// </summary>
        public void Refresh() {
            // Port names are sorted so the list order stays stable between refreshes and the
            // equality check below can skip unchanged results.
            string[] names=StringHelper.SortComNames(SerialPort.GetPortNames());
            List<string> newList=names.ToList();
            if(emptyItem!=null) {
                // With IsAddEmptyItemIfSingle set, the placeholder appears only when no ports were
                // found; otherwise it always leads the list.
                if(!IsAddEmptyItemIfSingle || newList.Count<=0) {
                    newList.Insert(0, emptyItem);
                }
            }
            string[] newArr=newList.ToArray();
            // An unchanged list raises no notifications and keeps the current selection untouched.
            if(DataHelper.ComapreLists(newArr, items)) {
                return;
            }
            items=newArr;
            DoPropertyChanged("Items");

            // IsHasItems counts real ports only, so a lone placeholder still reports no items.
            bool hasItems=names.Length>0;
            if(isHasItems!=hasItems) {
                isHasItems=hasItems;
                DoPropertyChanged("IsHasItems");
            }
            // With no prior selection, the first entry is picked, which is the placeholder when
            // one is present.
            // A selection whose port disappeared is reset to null here; either change raises
            // SelectedItem and SelectedChanged.
            NormalizeSelected(selectedItem??items.FirstOrDefault());
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Выполнить нормализацию выбранного элемента
        /// </summary>
        /// <param name="newSelected">Нормализовать текущий элемент с заданым значением</param>
        private void NormalizeSelected(string newSelected) {
            if(newSelected!=null) {
                // Only values present in the current Items survive; anything else becomes null.
                newSelected=items.Any((s) => s==newSelected)?newSelected:null;
            }
            if(selectedItem==newSelected) {
                return;
            }
            selectedItem=newSelected;
            DoPropertyChanged("SelectedItem");
            // Raised after the property notification, only when the normalized value actually
            // differs.
            if(SelectedChanged!=null) {
                SelectedChanged();
            }
        }
        #endregion
    }
}
