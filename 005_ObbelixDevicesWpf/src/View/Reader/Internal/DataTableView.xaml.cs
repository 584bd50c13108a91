using Obbelix.Devices;
using System.Windows;
using System.Windows.Controls;
using Obbelix.Devices;
using System.Windows;
using System.Windows.Threading;

namespace Obbelix.Devices.Wpf.View.Reader.Internal
{
    /// <summary>
    /// DataTableView.xaml에 대한 상호 작용 논리
    /// </summary>
    internal sealed partial class DataTableView : UserControl
    {
        #region Constructor

        #region Public

        /// <summary>
        /// DataTableView 클래스의 새 인스턴스를 초기화한다.
        /// </summary>
        public DataTableView()
        {
            // Loads the XAML layout, which also registers this control under the name userControl
            // so elements in that layout can bind back to this instance.
            this.InitializeComponent();
        }

        #endregion

        #endregion Constructor
    }
}
