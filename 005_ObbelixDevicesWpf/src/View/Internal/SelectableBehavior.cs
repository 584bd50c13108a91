/*
 * Keeps a tree of selectable items in step. A change on an item raises its events, bubbles a
 * notification up through its ancestors, and then makes its parent recompute its own selection
 * from its children. A group's own change is first pushed down to all of its children. The group's
 * lockSelected flag silences the recomputes and bubbles that its own push and recompute would
 * otherwise set off.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model.View;
using System.Linq;

namespace Obbelix.Devices.Wpf.View.Internal
{
    public class SelectableBehavior : BaseViewModel
    {
        #region Fields

        private readonly SelectableManyBehavior parent;
        /// <summary>
        /// Items start out selected.
        /// </summary>
        private bool isSelected = true;

        #endregion

        public SelectableBehavior(SelectableManyBehavior parent)
        {
            this.parent = parent;
        }

        protected virtual void DoBubbleSelectionChanged()
        {
            if (BubbleSelectionChanged != null) BubbleSelectionChanged();
            if (parent != null) parent.DoBubbleSelectionChanged();
        }

        public event Action SelectionChanged;
        public event Action BubbleSelectionChanged;

        public virtual bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                DoPropertyChanged("IsSelected");
                if (SelectionChanged !=  null) SelectionChanged();
                DoBubbleSelectionChanged();
                // This comes after the bubble, so ancestors are notified before they recompute.
                if (parent != null) parent.UpdateSelected();
            }
        }

       
    }
    public abstract class SelectableManyBehavior : SelectableBehavior
    {
        #region Fields

        private bool lockSelected;
        
        #endregion

        protected abstract IEnumerable<SelectableBehavior> Childs { get; }

        protected SelectableManyBehavior(SelectableManyBehavior parent) : base(parent)
        {
        }

        public sealed override bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                if (base.IsSelected == value) return;
                // While the lock is held, each child's bubble stops at this group and each child's
                // call to UpdateSelected returns at once. The next step then fires this group's
                // events only once.
                LockSelected(() => 
                {
                    foreach (var i in Childs)
                    {
                        i.IsSelected = value;
                    }
                });
                base.IsSelected = value;
            }
        }

        protected sealed override void DoBubbleSelectionChanged()
        {
            if (lockSelected) return;
            base.DoBubbleSelectionChanged();
        }

        private void LockSelected(Action exec)
        {
            if (exec == null) throw new ArgumentNullException("exec");
            if (lockSelected) return;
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
            // The group becomes true if any child is selected and false when it has no children.
            // The lock keeps the setter from pushing the new value back down and holds back this
            // group's bubble, though its own parent still recomputes.
            LockSelected(() => IsSelected = Childs.Any(c => c.IsSelected));
        }
    }
}
