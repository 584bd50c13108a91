/*
 * Shows a sequence of colored Run elements in a TextBlock or RichTextBox through an attached
 * property, and wraps a factory of such sequences as a view-model. When the property is bound to
 * Data, calling Refresh raises a change notification for Data. The binding then reads Data again,
 * which runs the factory again, and the change callback replaces the target's inlines with the new
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Wpf.Extras.ColorText {
    public sealed class ColorTextSource : BaseViewModel {
        public delegate IEnumerable<Run> RunFactory();
        private readonly RunFactory factory;

        #region AttachableDataSource

        public static readonly DependencyProperty InstanceProperty =
            DependencyProperty.RegisterAttached("Instance", typeof(IEnumerable<Run>), typeof(ColorTextSource),
                new FrameworkPropertyMetadata(default(IEnumerable<Run>),
                    FrameworkPropertyMetadataOptions.AffectsRender |
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (obj, e) => {
                        // A null value leaves the target's current content as it is instead of
                        // clearing it.
                        var runs = (IEnumerable<Run>)e.NewValue;
                        if (runs == null) {
                            return;
                        }

                        // The collection is cleared before adding, so each new value replaces the
                        // earlier runs rather than appending to them.
                        void SetRunsSafe(InlineCollection inlines) {
                            inlines.Clear();
                            inlines.AddRange(runs);
                        }

                        if (obj is RichTextBox richTextBox) {
                            var paragraph = new Paragraph();
                            SetRunsSafe(paragraph.Inlines);
                            var document = richTextBox.Document;
                            // A very large page width means lines in the RichTextBox only wrap
                            // past that width.
                            document.PageWidth = 1000000;
                            document.Blocks.ReFill(paragraph);

                        } else if (obj is TextBlock textBlock) {
                            SetRunsSafe(textBlock.Inlines);

                        } else {
                            // Any target other than these two controls throws, so the property
                            // only works on them.
                            throw new InvalidOperationException("unknown dest object type");
                        }
                    }));


        public static void SetInstance(DependencyObject obj, IEnumerable<Run> value) {
            obj.SetValue(InstanceProperty, value);
        }

        public static IEnumerable<Run> GetInstance(DependencyObject obj) {
            return (IEnumerable<Run>)obj.GetValue(InstanceProperty);
        }

        #endregion

        #region NonBinding
        public ColorTextSource(RunFactory factory) {
          if (factory == null) {
            throw new ArgumentNullException($"factory");
          }
          this.factory = factory;
        }

        /// <summary>
        /// Every read calls the factory again; the result is not cached.
        /// </summary>
        public IEnumerable<Run> Data => factory();

        /// <summary>
        /// Raising the notification for Data makes bindings read it again, which rebuilds the runs.
        /// </summary>
        public void Refresh() {
            DoPropertyChanged(nameof(Data));
        }
        #endregion
    }
}
