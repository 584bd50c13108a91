/*
 * Builds the main window's sub-models (tabs, overlay, task job panel, object tree) and keeps the
 * task job panel in step with running jobs. The handler on TaskJobRegister.JobActiveChanged
 * ignores jobs that are not ITaskJobVisual. For visual jobs it adds a panel item when the job
 * becomes active and removes the matching item when it stops, and both list changes go through
 * AppHelper.AsyncCall. The handler stays subscribed for the life of the model.
 */
using System.Linq;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.Model.Main.Overlay;
using Obbelix.Software.DeviceAdjuster.Model.Main.Tree;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.View;

namespace Obbelix.Software.DeviceAdjuster.Model.Main
{
    /// <summary>
    /// Представляет данные окна приложения <see cref="MainWindow"/>.
    /// </summary>
    internal sealed class WindowModel : BaseViewModel<ApplicationModel>
    {
        private ObjectTreeModel objectTree;
        private OverlayModel overlay;
        private TabsModel tabs;
        private TaskJobPanelModel taskJobInfo;

        /// <summary>
        /// Создаёт предварительно сконфигурированный экземпляр типа
        /// <see cref="WindowModel"/>.
        /// </summary>
        public WindowModel(ApplicationModel app)
            : base(app)
        {
            Tabs = new TabsModel();
            // Overlay and ObjectTree receive this model while it is still being constructed; Tabs
            // is already set when Overlay gets it, and all three other models are set when
            // ObjectTree gets it.
            Overlay = new OverlayModel(this);
            TaskJobInfo = new TaskJobPanelModel();
            ObjectTree = new ObjectTreeModel(this);
            TaskJobRegister.JobActiveChangedDelegate handler = (job, active) =>
            {
                // Jobs that are not ITaskJobVisual have no panel item and are skipped before
                // anything is marshalled.
                var visual = job as ITaskJobVisual;
                if (visual == null)
                    return;
                AppHelper.AsyncCall(() =>
                {
                    if (active)
                        TaskJobInfo.Items.Add(new TaskJobPanelModel.Item(visual));
                    else
                    {
                        // Items are matched by job reference. Only the first match is removed, and
                        // a job with no item is ignored, so a job reported active twice leaves one
                        // item after it stops.
                        var i = TaskJobInfo.Items.FirstOrDefault(item => item.Task == visual);
                        if (i != null)
                            TaskJobInfo.Items.Remove(i);
                    }
                });
            };
            TaskJobRegister.JobActiveChanged += handler;
        }

        /// <summary>
        /// Возвращает дерево объектов приложения.
        /// </summary>
        public ObjectTreeModel ObjectTree
        {
            get { return (objectTree); }
            private set { objectTree = value; }
        }

        /// <summary>
        /// Возвращает модель оверлея приложения.
        /// </summary>
        public OverlayModel Overlay
        {
            get { return (overlay); }
            private set { overlay = value; }
        }

        /// <summary>
        /// Возвращает модель вкладок приложения.
        /// </summary>
        public TabsModel Tabs
        {
            get { return (tabs); }
            private set { tabs = value; }
        }

        /// <summary>
        /// Возвращает версию настройщика.
        /// </summary>
        public string Version
        {
            // Reads the build resource text and trims surrounding whitespace on every access.
            get { return (Software.DeviceAdjuster.Properties.Resources.build.Trim()); }
        }

        /// <summary>
        /// Возвращает модель состояния задач.
        /// </summary>
        public TaskJobPanelModel TaskJobInfo
        {
            get { return (taskJobInfo); }
            private set { taskJobInfo = value; }
        }
    }
}
