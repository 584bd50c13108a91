using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Wpf.View
{
    /// <summary>
    /// The running jobs shown to the user; the owner fills Items from TaskJobRegister.JobActiveChanged.
    /// </summary>
    public sealed class TaskJobPanelModel
    {
        #region Constructors

        public TaskJobPanelModel()
        {
            Items = new ObservableCollection<Item>();
        }

        #endregion

        #region Fields, properties

        public ObservableCollection<Item> Items { get; private set; }

        #endregion

        #region Вложенный класс "Item"

        /// <summary>
        /// One running job with the command that cancels it.
        /// </summary>
        public sealed class Item
        {
            #region Constructors

            public Item(ITaskJobVisual task)
            {
                if (task == null)
                    throw new ArgumentNullException("task");

                Task = task;
                CancelCommand = new RelayCommand(task.Cancel);
            }

            #endregion

            #region Fields, properties

            public ITaskJobVisual Task { get; private set; }

            public ICommand CancelCommand { get; private set; }

            #endregion
        }

        #endregion
    }
}
