/*
 * Defines the root node of the device tree, serialized under an XML element named Root, and the
 * two actions it offers for loading the whole tree from an XML file and saving it to one.
 * Factories yields the inherited factories first, then the two shared actions, which the static
 * constructor builds once. Both actions take their model as the first item of the context they
 * receive. Loading clears the current selection through TreeNodeBaseHelper before it reads the
 * file.
 */
namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes {
    [System.Xml.Serialization.XmlRoot("Root")]
    sealed class DevicesTreeNodeModel : ContainerTreeNodeModel {
        /// <summary>
        /// Each model instance creates its own view instance when it is constructed.
        /// </summary>
        public override object Content { get; } = new View.Main.Tree.Nodes.DevicesNodeView();

        public override string IconKey => "Application.Root.Database";

        /// <summary>
        /// A null parent marks this node as the root of the tree.
        /// </summary>
        public override ITreeNodeBase Parent => null;

        public override System.Collections.Generic.IEnumerable<Obbelix.Helpers.Model.IInteractionFactory> Factories {
            get {
                foreach( Obbelix.Helpers.Model.IInteractionFactory f in base.Factories )
                    yield return f;

                foreach( Obbelix.Helpers.Model.IInteractionFactory f in interactionFactories )
                    yield return f;
            }
        }

        /// <summary>
        /// The static constructor fills this list once, and every instance shares it, with the load
        /// action first and the save action second.
        /// </summary>
        static readonly System.Collections.Generic.IList<Obbelix.Helpers.Model.IInteractionFactory> interactionFactories;

        static DevicesTreeNodeModel() {
            interactionFactories = [];
            var interaction = Obbelix.Helpers.Model.InteractionInfo<Obbelix.Helpers.Model.Interactions.IInteractionAction, DevicesTreeNodeModel>.Single;
            // The format yields a filter of the form "label
            // (*.tvh.app.cfg.xml)|*.tvh.app.cfg.xml", with the description before the bar and the
            // match pattern after it.
            string fileDialogFilter = string.Format("Дерево устройств ({0})|{0}", "*.tvh.app.cfg.xml");

            interactionFactories.Add(new Obbelix.Helpers.Model.Interactions.InteractionActionFactory(
                interaction
              , new Obbelix.Helpers.Model.IconicHeader("Открыть список из файла", "Application.Root.Load")
              , (context) => {
                    string path = Obbelix.Wpf.Helpers.AppHelper.ShowOpenFileDialog(fileDialogFilter);
                    // A null path means no file was chosen, so nothing changes.
                    if( path == null )
                        return;

                    // The selection is cleared before loading, even when loading then fails.
                    TreeNodeBaseHelper.DeselectAll();
                    // Enumerable.First throws if the context is empty.
                    var model = (DevicesTreeNodeModel)System.Linq.Enumerable.First(context);
                    // A non-null result counts as success. On failure the children are cleared, so
                    // a partly read tree is not kept, and an error message is shown.
                    if( Obbelix.Helpers.XmlStorage.LoadFromXmlFile(model, path) != null )
                        return;

                    model.Childs.Clear();
                    Obbelix.Wpf.Helpers.AppHelper.ShowMessage("Не удалось загрузить список!", true);
                }
            ) { BreakGroup = interactionFactories });

            // Both factories set BreakGroup to the same static list object.
            interactionFactories.Add(new Obbelix.Helpers.Model.Interactions.InteractionActionFactory(
                interaction
              , new Obbelix.Helpers.Model.IconicHeader("Сохранить список в файл", "Application.Root.Save")
              , (context) => {
                    string path = Obbelix.Wpf.Helpers.AppHelper.ShowSaveFileDialog(fileDialogFilter);
                    if( path == null )
                        return;

                    var model = (DevicesTreeNodeModel)System.Linq.Enumerable.First(context);
                    if( Obbelix.Helpers.XmlStorage.SaveToXmlFile(model, path) )
                        return;

                    Obbelix.Wpf.Helpers.AppHelper.ShowMessage("Не удалось сохранить список!", true);
                }
            ) { BreakGroup = interactionFactories });
        }
    }
}
