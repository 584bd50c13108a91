/*
 * Folds a burst of Request calls into one Execute raise after Delay milliseconds; calls made while
 * one is pending return at once.
 */
using System;
using System.Threading.Tasks;

namespace Obbelix.Helpers
{
    public sealed class SmoothEvent
	{
		#region Variables
		private int delay;
		private bool isRequested;
		#endregion

		#region Properties
		public int Delay
		{
			get { return this.delay; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");

				this.delay = value;
			}
		}
        #endregion

        #region Events
        public event Action Execute;
        #endregion

        #region Methods
        public async void Request()
        {
            if (this.isRequested)
                return;

            this.isRequested = true;
            try
            {
                if (this.delay > 0)
                    await Task.Delay(this.delay);
                else
                    await Task.Yield();
            }
            finally
            {
                // The flag is cleared before Execute is raised, so a Request made from a handler
                // schedules a new raise instead of being dropped. With Delay 0, Task.Yield still
                // defers the raise.
                this.isRequested = false;
            }

            // после всех условий вызываем событие
            if (this.Execute != null)
                this.Execute();
        }
        #endregion
    }
}
