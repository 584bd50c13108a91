using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WForms = System.Windows.Forms;

namespace Obbelix.Wpf
{
    /// <summary>
    /// Wraps a Windows Forms screen so WPF code gets WPF Size and Rect values.
    /// </summary>
    public sealed class ScreenInfo
    {
        private readonly WForms.Screen screen;

        #region Constructors

        private ScreenInfo(WForms.Screen screen)
        {
            if (screen == null)
                throw new ArgumentNullException("screen");
            this.screen = screen;
        }

        #endregion

        #region Fields, properties

        /// <summary>
        ///     Коллекция информации по всем экранам, подключённым к системе.
        /// </summary>
        public static ScreenInfo[] All
        {
            // Builds a new snapshot on every read, so monitors added or removed later show up on
            // the next call.
            get { return WForms.Screen.AllScreens.Select(s => new ScreenInfo(s)).ToArray(); }
        }

        /// <summary>
        ///     Флаг, указывающий, является ли данный экран основным.
        /// </summary>
        public bool IsPrimary
        {
            get { return screen.Primary; }
        }

        /// <summary>
        ///     Размер экрана.
        /// </summary>
        public Size Size
        {
            // Full bounds in device pixels, including the taskbar; no DPI scaling is applied.
            get { return new Size(screen.Bounds.Width, screen.Bounds.Height); }
        }

        /// <summary>
        ///     Прямоугольная область экрана.
        /// </summary>
        public Rect Area
        {
            get
            {
                // WorkingArea, not Bounds: the taskbar and docked bars are excluded, so Area can
                // be smaller than Size.
                System.Drawing.Rectangle bounds = screen.WorkingArea;
                return new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Получить информацию об экране, на котором находится указанное окно.
        /// </summary>
        /// <param name="window">Окно</param>
        /// <returns>Экран</returns>
        /// <exception cref="ArgumentNullException">В метод передан пустой объект.</exception>
        public static ScreenInfo FromWindow(Window window)
        {
            // A window not yet shown has a zero handle; Windows Forms then falls back to a screen
            // rather than failing.
            return new ScreenInfo(WForms.Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }

        public override string ToString()
        {
            return screen.ToString();
        }

        #endregion
    }
}
