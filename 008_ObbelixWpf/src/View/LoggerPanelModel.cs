/*
 * Holds entries for a logger panel. Items is an ObservableCollection exposed as IList, and each
 * Item is an entry that cannot change after creation, stamped with the local time at which it was
 * built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obbelix.Helpers.Model;

namespace Obbelix.Wpf.View
{
    public sealed class LoggerPanelModel
    {
        #region Constructors

        public LoggerPanelModel()
        {
            Items = new ObservableCollection<Item>();
        }

        #endregion

        #region Fields, properties

        public IList<Item> Items { get; private set; }

        #endregion

        #region Вложенный класс "Item"

        public sealed class Item
        {
            #region Constructors

            public Item(string message, LoggerLevel level, int threadId, string threadName = null)
            {
                // A null message and an empty message both raise ArgumentNullException.
                if (String.IsNullOrEmpty(message))
                    throw new ArgumentNullException("message");

                Level = level;
                Message = message;
                TimeStamp = DateTime.Now;
                ThreadId = threadId;
                // A null thread name is replaced with a fixed placeholder text, so ThreadName is
                // not null.
                ThreadName = threadName ?? "Без имени";
            }

            #endregion

            #region Fields, properties

            public string Message { get; private set; }

            public LoggerLevel Level { get; private set; }

            public DateTime TimeStamp { get; private set; }

            public int ThreadId { get; private set; }

            public string ThreadName { get; private set; }

            public string Header
            {
                // The thread id comes first, then the time. Thread 7 gives "#7", two spaces, then
                // day.month.two-digit-year and 24-hour time with seconds.
                get { return String.Format("#{1}  {0}", TimeStamp.ToString("dd.MM.yy HH:mm:ss"), ThreadId); }
            }

            #endregion
        }

        #endregion
    }
}
