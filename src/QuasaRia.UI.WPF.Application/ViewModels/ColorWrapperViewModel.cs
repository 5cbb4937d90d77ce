using QuasaRia.UI.WPF.Helpers;
using System;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.Application.ViewModels
{
    /// <summary>
    /// Wrapper view model for exposing a colour string as a SolidColorBrush
    /// to interface with the colour gallery.
    /// </summary>
    public class ColorWrapperViewModel : NotificationObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorWrapperViewModel"/> class.
        /// </summary>
        /// <param name="getter">The getter.</param>
        /// <param name="setter">The setter.</param>
        public ColorWrapperViewModel(Func<string> getter, Action<SolidColorBrush> setter)
        {
            this.getter = getter;
            this.setter = setter;
        }

        #endregion Constructors

        #region Properties

        private Func<string> getter;

        private Action<SolidColorBrush> setter;

        /// <summary>
        /// Gets or sets the brush to pass to or from the <see cref="getter"/>
        /// or <see cref="setter"/> action.
        /// </summary>
        public SolidColorBrush GalleryColorArgb
        {
            get
            {
                // The getter must return a string ColorConverter accepts, such as "#FF00FF00" or a
                // named colour. A null or invalid string throws. A new brush is built on every
                // read.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(getter()));
            }
            set
            {
                // The setter receives the brush itself; any conversion back to a string is up to
                // the caller. The change is raised after storing so that the gallery re-reads
                // through the getter.
                setter(value);
                RaisePropertyChanged(() => GalleryColorArgb);
            }
        }

        #endregion Properties
    }
}
