using System.Xml.Serialization;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    /// <summary>
    /// Представляет узел дерева, который содержит устроство Pulsar.
    /// </summary>
    [XmlRoot("Pulsar")]
    internal sealed class PulsarTreeNodeModel : DeviceTreeNodeModel
    {
        /// <summary>
        /// Представляет отображение данного узла.
        /// </summary>
        private readonly PulsarNodeView view;

        /// <summary>
        /// Инициализирует новый экземпляр модели дерева с параметрами устройства по умолчанию.
        /// </summary>
        public PulsarTreeNodeModel()
            : this((uint)0)
        {

        }
        /// <summary>
        /// Инициализирует новый экземпляр модели дерева с указанным сетевым адресом устройства.
        /// </summary>
        /// <param name="address">Адрес устройства.</param>
        public PulsarTreeNodeModel(uint address)
            : this((PulsarDeviceModel)PulsarUnknownDeviceModel.CreateDevice(address))
        {

        }
        /// <summary>
        /// Инициализирует новый экземпляр модели дерева с указанной моделью устройства.
        /// </summary>
        /// <param name="model">Модель устройства.</param>
        public PulsarTreeNodeModel(PulsarDeviceModel model)
            : base(model)
        {
            // Each node owns its own view instance, which Content returns unchanged.
            view = new PulsarNodeView();
        }

        /// <summary>
        /// Returns the same view on every read, so bindings see one stable object.
        /// </summary>
        public override object Content
        {
            get { return view; }
        }
    }
}
