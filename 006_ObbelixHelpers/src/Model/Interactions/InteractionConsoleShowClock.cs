/*
 * Base console interaction that tracks whether its clock is shown: starting sets a flag, stopping
 * clears it, and ticks do nothing unless overridden.
 */
using System;


namespace Obbelix.Helpers.Model.Interactions
{
    public abstract class InteractionConsoleShowClock : InteractionConsole, IInteractionConsoleShowClock
    {
        protected InteractionConsoleShowClock(IInteractionFactory sourceFactory, IIconicHeader header) : base(sourceFactory, header)
        {
        }
        public virtual void OnClockStart(Action<TimeSpan> config)
        {
            this.IsShowm = true;
        }

        public virtual void OnClockStop()
        {
            this.IsShowm = false;
        }

        public virtual void OnClockTick()
        {
        }

        /// <summary>
        /// Subclasses can read this flag but only the start and stop methods here change it.
        /// </summary>
        protected bool IsShowm { get; private set; }
    }
}
