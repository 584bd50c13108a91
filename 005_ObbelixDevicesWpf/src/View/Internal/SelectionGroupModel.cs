/*
 * Tree node whose selection follows its children: setting it pushes the value down to every child,
 * and a change in a child recomputes it as "any child selected". The lockSelected flag is set only
 * inside LockSelected. It stops the push-down and the recompute from re-entering each other, and
 * it holds back this node's upward bubbling while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Internal
{
    public abstract class SelectionGroupModel : SelectionModel
    {
        private bool lockSelected;

        protected abstract IEnumerable<SelectionModel> Childs { get; }

        protected SelectionGroupModel(SelectionGroupModel group) : base(group)
        {
        }

        /// <summary>
        /// Children are set under the lock, so their calls back to UpdateSelected and to this
        /// node's bubbling do nothing; this node's own value is set afterwards, which raises its
        /// events and bubbles once.
        /// </summary>
        public sealed override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                if (base.IsSelected == value)
                    return;

                LockSelected(() =>
                {
                    foreach (var child in Childs)
                    {
                        child.IsSelected = value;
                    }
                });

                base.IsSelected = value;
            }
        }

        protected sealed override void DoBubbleSelectionChanged()
        {
            if (lockSelected)
                return;

            base.DoBubbleSelectionChanged();
        }

        private void LockSelected(Action exec)
        {
            if (exec is null)
                throw new ArgumentNullException(nameof(exec));

            if (lockSelected)
                return;

            lockSelected = true;

            try
            {
                exec();
            }
            finally
            {
                lockSelected = false;
            }
        }

        public void UpdateSelected()
        {
            LockSelected(() =>
            {
                // The setter's inner LockSelected returns at once because the lock is already
                // held, so children are not pushed; with children A off and B on, the group stays
                // selected, and once B is turned off it becomes unselected.
                IsSelected = Childs.Any(c => c.IsSelected);
            });
        }
    }
}
