using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Obbelix.Helpers.Model.View
{
    /// <summary>
    /// Базова реалізація для View Model у патернах на підтримці Обсерверів.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Запустити подію зміни властивості. Якщо визначати оновлення у властивості, то викликати в геттері,
        /// інакше визначати викликом в сетері, з переданням властивості setter у пераметр propertyName
        /// </summary>
        /// <param name="propertyName">Назва властивості яка змінилась</param>
        protected void DoPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Set passes its caller's name here, and an empty or null name throws.
            if (String.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            // The virtual hook runs before subscribers are notified, so an override sees the
            // change first.
            OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Отримати назву властивості з виразу.
        /// </summary>
        protected static string NameOf(Expression<Func<object>> expr)
        {
            return expr.NameOf();
        }

        /// <summary>
        /// Запустити подію зміни властивості. Якщо визначати оновлення у властивості, то викликати в геттері,
        /// інакше визначати викликом в сетері.
        /// Обов'язкова передача expression у цей метод, щоб він назву properityName отримав коректно
        /// з верхнього метода, а не з нижнього DoPropertyChanged - через особливості CallerMemberName.
        /// </summary>
        /// <param name="expr">Властивість</param>
        protected void DoPropertyChanged(Expression<Func<object>> expr)
        {
            this.DoPropertyChanged(NameOf(expr));
        }

        /// <summary>
        /// Викликається перед подією зміни властивості.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null, bool ignoreIfEquals = true)
        {
            // A null field skips the equality check, so assigning null over null still raises the
            // event; with ignoreIfEquals false every call raises it.
            if (ignoreIfEquals)
                if (field?.Equals(value) == true)
                    return false;

            // The field is written before the name is checked, so if DoPropertyChanged throws, the
            // new value stays stored.
            field = value;
            DoPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Stores the value; PropertyChanged is raised only when notify is true.
        /// </summary>
        protected bool Set<T>(ref T field, T value, bool notify, [CallerMemberName] string propertyName = null, bool ignoreIfEquals = true)
        {
            if (notify)
                return Set(ref field, value, propertyName, ignoreIfEquals);

            if (ignoreIfEquals)
                if (field?.Equals(value) == true)
                    return false;

            field = value;
            return true;
        }

        /// <summary>
        /// Same as Set with notify.
        /// </summary>
        protected bool Set<T>(ref T field, T value, bool raiseHandlers, bool ignoreIfEquals = true, [CallerMemberName] string propertyName = null)
        {
            return Set(ref field, value, notify: raiseHandlers, propertyName: propertyName, ignoreIfEquals: ignoreIfEquals);
        }
    }
}
