/*
 * Implements tri-state selection for nodes that have children, as a plain class and a generic
 * base-view-model class with the same logic. Setting IsSelected pushes the value down to every
 * non-null child and then tells the parent to recount. When a child reports back through
 * NotifyChildChanged, this node recounts its children. Only if the result differs does it store
 * the result, raise a change and pass the notice further up. Children must be non-null before
 * IsSelected is set or a child reports.
 */
using Obbelix.Helpers.Model.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Derived classes supply Children, and the selection logic only reads it.
    /// </summary>
    public abstract class SelectableParentViewModel : BaseViewModel, ISelectableParent
    {
        public abstract IEnumerable<ISelectable> Children { get; }
        
        protected SelectableParentViewModel(ISelectableParent parent = null)
        {
            Parent = parent;
        }


        private bool? isSelected;
        public bool? IsSelected
        {
            get => isSelected;
            set
            {
                //"Отсечка" для установки одного и того же значения 
                if (isSelected == value) return;
                // The field is written before the children are visited. Children that point back
                // to this node report in during the loop, so the node can recount to null halfway
                // through and settles on the final state after the last child is set.
                isSelected = value;

                // Сначала распространяем выбор вниз
                foreach (var child in Children)
                {
                    if (child != null)
                    {
                        child.IsSelected = value;
                    }
                }

                // Затем уведомляем родителя об этом взрыве, чтобы он пересчитал свое состояние
                Parent?.NotifyChildChanged();

                DoPropertyChanged();
            }
        }

        /// <summary>
        /// Settable within the assembly, so a parent can be attached after construction.
        /// </summary>
        public ISelectableParent Parent { get; internal set; }

        public void NotifyChildChanged()
        {
            // Unlike the setter, this writes the field directly, so the recomputed state is not
            // pushed down to the children.
            bool? newState = CalculateState();

            if (isSelected != newState)
            {
                isSelected = newState;
                DoPropertyChanged(nameof(IsSelected));
                // Передаем уведомление дальше еще выше
                Parent?.NotifyChildChanged();
            }
        }

        /// <summary>
        /// Counts only non-null children, and a node with none counts as selected. For example,
        /// true, true, null gives null; false, false gives false; null, null gives null because
        /// neither count reaches the total.
        /// </summary>
        private bool? CalculateState()
        {
            var activeChildren = Children.Where(child => child != null);

            if (!activeChildren.Any())
                return true;

            int totalCount = activeChildren.Count();
            int trueCount = activeChildren.Count(x => x.IsSelected == true);
            int falseCount = activeChildren.Count(x => x.IsSelected == false);

            // 3. Определяем статус (Null если хоть один Null, или есть разные значения)
            if (trueCount == totalCount) return true;
            if (falseCount == totalCount) return false;

            return null;
        }
    }

    /// <summary>
    /// Same selection logic as the plain class, for view models that wrap a source object of type
    /// T.
    /// </summary>
    public abstract class SelectableParentViewModel<T> : BaseViewModel<T>, ISelectableParent where T : class
    {
        public abstract IEnumerable<ISelectable> Children { get; }

        protected SelectableParentViewModel(T source, ISelectableParent parent = null) : base(source)
        {
            Parent = parent;
        }


        private bool? isSelected;
        public bool? IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;

                // Распространяем выбор на всех дочерних
                foreach (var item in Children)
                {
                    if (item != null)
                    {
                        item.IsSelected = value;
                    }
                }

                Parent?.NotifyChildChanged();

                DoPropertyChanged();
            }
        }

        public ISelectableParent Parent { get; internal set; }

        /// <summary>
        /// Returns early when nothing changed, which stops the notice from climbing further up the
        /// tree.
        /// </summary>
        public void NotifyChildChanged()
        {
            bool? calculated = CalculateState();

            if (isSelected == calculated) return;

            isSelected = calculated;
            DoPropertyChanged(nameof(IsSelected));
            Parent?.NotifyChildChanged();
        }

        /// <summary>
        /// Same counting rule as the plain class: all true gives true, all false gives false,
        /// anything else gives null, and no non-null children gives true.
        /// </summary>
        private bool? CalculateState()
        {
            var present = Children.Where(item => item != null);

            if (!present.Any())
                return true;

            int count = present.Count();
            int selected = present.Count(x => x.IsSelected == true);
            int unselected = present.Count(x => x.IsSelected == false);

            if (selected == count) return true;
            if (unselected == count) return false;

            return null;
        }
    }
}
