/*
 * Edits a report font: face, size, colour, style and underline. Face and size are offered as lists
 * of small option objects, each headed by an Inherit entry that writes null to the model when
 * chosen; the constructor builds the lists from the installed system font families and the sizes 6
 * to 72 and preselects the entries matching the font. Style and underline pass straight through to
 * the model. Colour is held as an ARGB string on the font and offered as a brush for the colour
 * picker, with FontColorStyle tracking whether it is inherited or solid; Save must be called to
 * clear the colour when the style is Inherit.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Fonts
{
    public class FontViewModel : QuasaRiaViewModel
    {

        public ObservableCollection<FontFace> AvailableFonts { get; }
        public ObservableCollection<FontSize> FontSizes { get; }
        protected Font font;
        /// <summary>
        /// Holds the AvailableFonts entry picked in the constructor until the setter replaces it.
        /// </summary>
        protected FontFace selectedFont;

        public FontSize SelectedFontSize
        {
            get => selectedFontSize;
            set
            {
                if (selectedFontSize != value)
                {
                    selectedFontSize = value;

                    // A null selection also writes a null size, the same as choosing the Inherit
                    // entry.
                    if (selectedFontSize?.Inherit ?? false)
                    {
                        font.FontSize = null;
                    }
                    else
                    {
                        font.FontSize = selectedFontSize?.Size;
                    }




                    RaisePropertyChanged(() => SelectedFontSize);
                }
            }
        }


        /// <summary>
        /// Backing field for SelectedFontSize, set in the constructor to an entry of FontSizes or
        /// left null.
        /// </summary>
        protected FontSize selectedFontSize;

        /// <summary>
        /// Both bounds are inclusive: 6 to 72 gives 67 size entries after the Inherit entry.
        /// </summary>
        private int MinimumFontSize = 6;
        private int MaximumFontSize = 72;

        protected ColorSetting fontColorStyle;
        protected string fillColorGroupName;
        public ColorSetting FontColorStyle
        {
            get => fontColorStyle;
            set
            {
                if (fontColorStyle != value)
                {
                    fontColorStyle = value;
                    RaisePropertyChanged(() => FontColorStyle);
                }
            }
        }

        public string FontColorGroupName => fillColorGroupName;

        public string FontColorArgb
        {
            get
            {
                if (font.FontColorArgb != null)
                {
                    return font.FontColorArgb;
                }

                // With no colour of its own, the font is shown as opaque black. Writing that value
                // back sets it on the model, because the setter compares against the stored
                // value and not the displayed one.
                return "#FF000000"; //black

            }
            set
            {
                if (font.FontColorArgb != value)
                {
                    // A null colour marks the style Inherit and any other value Solid; the style
                    // setter raises its own notification.
                    FontColorStyle = value == null ?
                        ColorSetting.Inherit :
                        ColorSetting.Solid;
                    font.FontColorArgb = value;
                    RaisePropertyChanged(() => FontColorArgb);
                    RaisePropertyChanged(() => GalleryColorArgb);
                }
            }
        }


        //This Property is used in order to bind to the Color-Picker using its ArgbColor dependency property 
        public SolidColorBrush GalleryColorArgb
        {
            // Parses the displayed ARGB string, so a font without a colour of its own yields a
            // black brush; a string ColorConverter cannot parse makes this getter throw.
            get => new SolidColorBrush((Color)ColorConverter.ConvertFromString(FontColorArgb));
            // The brush's string form is a #AARRGGBB hex value, which is stored through
            // FontColorArgb so the colour style and notifications follow.
            set => FontColorArgb = value.ToString();
        }




        public FontStyle FontStyle
        {
            get => font.FontStyle;
            set
            {
                if (FontStyle != value)
                {
                    font.FontStyle = value;
                    RaisePropertyChanged(() => FontStyle);
                }
            }
        }



        public FontFace SelectedFont
        {
            get => selectedFont;
            set
            {
                if (selectedFont != value)
                {
                    selectedFont = value;

                    // As with sizes, a null selection writes a null face.
                    if (selectedFont?.Inherit ?? false)
                    {
                        font.FontFace = null;
                    }
                    else
                    {
                        font.FontFace = selectedFont?.FontFaceName;
                    }



                    RaisePropertyChanged(() => SelectedFont);
                }
            }
        }


        public UnderlineType UnderlineType
        {
            get => font.UnderlineType;
            set
            {
                if (UnderlineType != value)
                {
                    font.UnderlineType = value;
                    RaisePropertyChanged(() => UnderlineType);
                }
            }
        }



        public FontViewModel(Font font)
        {
            // Built from a new GUID, so each instance has a distinct colour group name.
            fillColorGroupName = Guid.NewGuid().ToString() + "_FontColor";
            AvailableFonts = new ObservableCollection<FontFace>();
            FontSizes = new ObservableCollection<FontSize>();

            Contract.RequiresNotNull(font, nameof(font));

            this.font = font;

            // Heads the face list; its Inherit flag, not its name, makes choosing it write null to
            // the model.
            var fontFaceInherit = new FontFace()
            {
                FontFaceName = "Inherit",
                Inherit = true
            };
            AvailableFonts.Add(fontFaceInherit);

            // Families are sorted by display name and matched to the stored face by Source; when
            // none matches, including when the stored face is null, the Inherit entry is selected
            // below.
            foreach (var family in System.Windows.Media.Fonts.SystemFontFamilies.OrderBy(f => f.ToString()))
            {
                var fontFace = new FontFace() { FontFaceName = family.ToString() };
                AvailableFonts.Add(fontFace);
                if (family.Source == font.FontFace)
                {
                    selectedFont = fontFace;
                }
            }

            if (selectedFont == null)
            {
                selectedFont = fontFaceInherit;
            }



            // The size 12 here is only carried on the option; it displays as Inherit and choosing
            // it writes null.
            var fontSizeInherit = new FontSize()
            {
                Inherit = true,
                Size = 12
            };
            FontSizes.Add(fontSizeInherit);

            for (int i = MinimumFontSize; i <= MaximumFontSize; i++)
            {
                var fontSize = new FontSize() { Size = i };
                FontSizes.Add(fontSize);
                // A stored size outside 6 to 72, such as 80, matches no entry and leaves the
                // selection null, because the Inherit fallback below applies only when no size is
                // stored at all.
                if (font.FontSize.HasValue)
                {
                    if (font.FontSize.Value == i)
                    {
                        selectedFontSize = fontSize;
                    }
                }
            }

            if (!font.FontSize.HasValue)
            {
                selectedFontSize = fontSizeInherit;
            }




            // Colour style starts Solid; a null colour or the value #00FFFFFF counts as inherited.
            fontColorStyle = ColorSetting.Solid;

            if (font.FontColorArgb == "#00FFFFFF" || font.FontColorArgb == null)
            {
                fontColorStyle = ColorSetting.Inherit;
            }

        }

        /// <summary>
        /// Only the colour needs work here, since every other setting was written to the font by
        /// its setter; for example, a font stored with #00FFFFFF opens as Inherit and, if left so,
        /// is saved with a null colour.
        /// </summary>
        public void Save()
        {
            if (FontColorStyle == ColorSetting.Inherit)
            {
                font.FontColorArgb = null;
            }
        }

        /// <summary>
        /// Option for the face list; Inherit marks the entry that stands for no face of its own.
        /// </summary>
        public class FontFace : QuasaRiaViewModel
        {
            public bool Inherit { get; set; }
            public string FontFaceName { get; set; }

            public override string ToString()
            {
                return FontFaceName;
            }
        }


        /// <summary>
        /// Option for the size list; it displays as Inherit for the inherit entry and as the number
        /// otherwise.
        /// </summary>
        public class FontSize : QuasaRiaViewModel
        {
            public bool Inherit { get; set; }
            public int Size { get; set; }

            public override string ToString()
            {
                if (Inherit)
                {
                    return "Inherit";
                }

                return Size.ToString();
            }
        }
    }
}
