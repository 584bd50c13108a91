/*
 * Exposes a tool node for SD card archive values that carries a list of child nodes and a single
 * interaction console. The constructor builds a panel view whose data context is a model given
 * this tool, and wraps it in a private console. The tool offers that console's factory as its only
 * interaction factory.
 */
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.CardArchivesPanel;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc.Tools
{
    public sealed class HeatMeterCalcCardArchivesTool : VisualTool, IVisualToolNode
    {
        private const string Caption = "Архивные значения SD карты";
        private const string IconKey = "Device.Pulsar.HeatCalc.Console.Archive";

        private readonly InteractionConsoleImpl console;

        /// <summary>
        /// Observable, so anything bound to Childs sees additions and clears as they happen.
        /// </summary>
        private ObservableCollection<IVisualToolNode> childs;

        public HeatMeterCalcCardArchivesTool()
            : base(new IconicHeader(Caption, IconKey))
        {
            this.childs = new ObservableCollection<IVisualToolNode>();

            // The model receives this tool, so it can reach the tool's members.
            this.console = new InteractionConsoleImpl(
            new CardArchivesPanelView()
            {
                DataContext = new CardArchivesPanelModel(this)
            });
        }

        public void Add(IVisualToolNode toolNode) => this.childs.Add(toolNode);

        public void AddRange(params IVisualToolNode[] toolNodes) => DataHelper.AddRange(this.childs, toolNodes);

        /// <summary>
        /// Clears first, so observers see a reset before the new nodes are added.
        /// </summary>
        public void Set(params IVisualToolNode[] toolNodes)
        {
            this.childs.Clear();
            DataHelper.AddRange(this.childs, toolNodes);
        }

        protected override IEnumerable<IInteractionFactory> InteractionFactories
        {
            get
            {
                yield return this.console.SourceFactory;
            }
        }

        /// <summary>
        /// Always null, so this node acts as the root of its tree.
        /// </summary>
        IVisualToolNode ITreeNode<IVisualToolNode>.Parent { get { return null; } }

        public IEnumerable<IVisualToolNode> Childs => this.childs;

        /// <summary>
        /// Disposing the console disposes the wrapped panel view.
        /// </summary>
        private sealed class InteractionConsoleImpl : IInteractionConsole
        {
            private readonly IDisposable content;

            public InteractionConsoleImpl(IDisposable content)
            {
                if (content == null)
                {
                    throw new ArgumentNullException(nameof(content));
                }

                this.content = content;
                this.Header = new IconicHeader(Caption, IconKey);

                // The allocator ignores its context and returns this same console instance each
                // time.
                this.SourceFactory = InteractionFactory.Default(
                    new InteractionFactory.InteractionAllocator(context => this),
                    InteractionInfo<InteractionConsoleImpl, HeatMeterCalcCardArchivesTool>.Single,
                    null);
            }

            public IIconicHeader Header { get; }

            public IInteractionFactory SourceFactory { get; }

            void IDisposable.Dispose() => this.content.Dispose();

            /// <summary>
            /// Attaching and detaching need no work here.
            /// </summary>
            void IInteractionConsole.OnAttached()
            {
            }

            void IInteractionConsole.OnDetached()
            {
            }

            /// <summary>
            /// The wrapped view itself is the displayed content.
            /// </summary>
            public object Content => this.content;
        }
    }
}
