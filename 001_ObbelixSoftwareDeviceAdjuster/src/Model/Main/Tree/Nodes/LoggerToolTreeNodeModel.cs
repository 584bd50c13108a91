/*
 * Tree node that shows a logger panel. Its tool is a new LoggerPanelTool, pushed onto Log with
 * LoggerScope.Previous before the base constructor receives it, and Content returns a
 * LoggerNodeView created for each node.
 */
using System;
using Obbelix.Helpers.Model;
using Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.Model.Tools;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    internal sealed class LoggerToolTreeNodeModel : ToolItemTreeNodeModel
    {
        private readonly LoggerNodeView view;

        public LoggerToolTreeNodeModel()
            : base(CreateTool())
        {
            view = new LoggerNodeView();
        }

        public override Object Content
        {
            get { return (view); }
        }

        private static IVisualTool CreateTool()
        {
            LoggerPanelTool result = new LoggerPanelTool();
            Log.Push(LoggerScope.Previous, result);
            return (result);
        }
    }
}
