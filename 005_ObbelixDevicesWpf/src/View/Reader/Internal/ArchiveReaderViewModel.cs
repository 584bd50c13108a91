/*
 * Builds the list of archive types a reader can offer for its active value columns, and keeps the
 * selected type on one of them. The constructor groups the parameter kinds by their parent
 * parameter and sorts each group by archive type, so each group's first entry holds its lowest
 * type. UpdateArchives depends on that order. It runs once through Caller.Async and again whenever
 * the root bubbles a selection change, rebuilding Archives and adjusting Archive, which is stored
 * in DateStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;
using Obbelix.Protocols;

namespace Obbelix.Devices.Wpf.View.Reader.Internal {
    internal abstract class ArchiveReaderViewModel : ReaderViewModel {
        protected internal ArchiveReaderViewModel(IList<ParamKindInfo> paramSet)
            : base(paramSet, ArchiveReaderCommon.DeselectedParams) {

            // The start date defaults to ten days before the current local time.
            DateStart = new ArchiveDateViewModel() {
                Value = DateTime.Now.AddDays(-10),
            };

            kindsByParam = new Dictionary<ParamDataInfo, List<ParamKindInfo>>();
            // Kinds that share a parent land in one list, so each parameter maps to all of its
            // archive kinds.
            foreach (ParamKindInfo kind in paramSet) {
                ParamDataInfo param = kind.Parent;

                List<ParamKindInfo> list;
                if (!kindsByParam.TryGetValue(param, out list)) {
                    list = new List<ParamKindInfo>();
                    kindsByParam.Add(param, list);
                }

                list.Add(kind);
            }

            // The sort is ascending by the enum's underlying value, which makes First() in
            // UpdateArchives the lowest archive type of a parameter.
            foreach (KeyValuePair<ParamDataInfo, List<ParamKindInfo>> e in kindsByParam)
                e.Value.Sort((a, b) => GetArchiveTypeByKind(a).CompareTo(GetArchiveTypeByKind(b)));

            Archives = new ObservableCollection<ArchiveSelectorItem>();
            Action updateArchives = UpdateArchives;
            Root.BubbleSelectionChanged += updateArchives;
            // The list is built once here as well, so it is filled before any selection change
            // occurs.
            Caller.Async(updateArchives, true, 0);
        }

        public enum ArchiveKind { Implict, Partial, Full }
        public sealed class ArchiveSelectorItem {
        	internal ArchiveSelectorItem(ArchiveType type, ArchiveKind kind) {
                Type = type;
                Kind = kind;
            }

            public ArchiveKind Kind { get; private set; }
            public ArchiveType Type { get; private set; }
            /// <summary>
            /// The display text comes from the enum's friendly name, not from Type.ToString().
            /// </summary>
            public string Name { get { return EnumHelper<ArchiveType>.FriendlyName(Type); } }
        }

        protected readonly Dictionary<ParamDataInfo, List<ParamKindInfo>> kindsByParam;

        protected static ArchiveType GetArchiveTypeByKind(ParamKindInfo param) {
            return ((ArchiveValueKind)param.ValueKind).Type;
        }

        /// <summary>
        /// The setter raises a change notification only when the value really differs.
        /// </summary>
        public virtual ArchiveType Archive {
            get { return DateStart.ArchiveType; }
            set {
                if (DateStart.ArchiveType == value)
                    return;
                DateStart.ArchiveType = value;
                DoPropertyChanged("Archive");
            }
        }

        public IList<ArchiveSelectorItem> Archives { get; private set; }
        public ArchiveDateViewModel DateStart { get; private set; }

        /// <summary>
        /// Archive readers report period reading as unavailable.
        /// </summary>
        public sealed override bool IsPeriodReadingAllow {
            get { return false; }
        }

        private void UpdateArchives() {
            var columns = ActiveValueColumns;
            bool hasNonIntegralColumn = false;
            ArchiveType? coarsestBaseType = null;
            foreach (DataColumnModel c in columns) {
                var vc = c.Info.Group as AccountValueGroup;
                // A single non-integral column is enough to set hasNonIntegralColumn.
                if (vc == null || vc.Type != AccountValueGroup.ValueType.Integral)
                    hasNonIntegralColumn = true;

                // Every column's Info must be a key built from paramSet, or the lookup throws
                // KeyNotFoundException.
                ArchiveType t = GetArchiveTypeByKind(kindsByParam[c.Info].First());
                // coarsestBaseType ends as the highest of the columns' lowest types, so
                // every offered type is derivable for every column.
                if (coarsestBaseType == null)
                    coarsestBaseType = t;
                else if (coarsestBaseType < t)
                    coarsestBaseType = t;
            }

            // The list is cleared before the early return, so with no active columns it stays
            // empty and Archive is left as it was.
            Archives.Clear();
            if (coarsestBaseType == null)
                return;

            foreach (ArchiveType type in EnumHelper<ArchiveType>.Values.Where(t =>
                ArchiveTypeHelper.CanImitateFrom(t, (ArchiveType)coarsestBaseType))) {

                // count is the number of columns that store this type directly.
                int count = columns.Count(c => kindsByParam[c.Info].Any(k =>
                    GetArchiveTypeByKind(k) == type));

                // Example: with three columns, one of them non-integral, a type stored by only two
                // columns is skipped.
                if (hasNonIntegralColumn && count != columns.Count)
                    continue;

                // Implict means no column stores this type and it is only derived from coarsestBaseType.
                ArchiveKind kind = ArchiveKind.Implict;
                // Example: with three columns, count 3 gives Full, 1 or 2 gives Partial, and 0
                // gives Implict.
                if (count == columns.Count)
                    kind = ArchiveKind.Full;
                else if (count > 0)
                    kind = ArchiveKind.Partial;
                Archives.Add(new ArchiveSelectorItem(type, kind));
            }

            // This raises the selection to at least the coarsest base type.
            if (Archive < coarsestBaseType)
                Archive = coarsestBaseType.Value;

            // An empty list falls to the else branch, so the notification still fires and the
            // selection keeps its value.
            if (Archives.Count > 0 && Archives.All(a => a.Type != Archive))
                Archive = Archives.First().Type;
            else
                DoPropertyChanged("Archive");
        }
    }
}
