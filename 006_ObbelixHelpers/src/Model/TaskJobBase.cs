using System;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Отменяемый выполняемый процесс (задача)
    /// </summary>    
    public class TaskJobBase : ITaskJobBase
    {               
        /// <summary>
        /// Отмена задачи
        /// </summary>
        public void Cancel()
        {
            // Repeated calls do nothing, so IsCanceledChanged fires at most once.
            if (IsCanceled)
                return;

            IsCanceled = true;
            IsCanceledChanged?.Invoke();
        }

        /// <summary>
        /// Задача отменена
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Задача отменена
        /// </summary>
        public event Action IsCanceledChanged;
    }
}
