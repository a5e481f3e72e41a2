/*
 * Defines a Button subclass that holds icon, text-row, badge and warning-badge settings as
 * dependency properties, so a style or template can bind to them. None of the registrations has a
 * change callback, so the class itself reacts to no value change. Any visual effect comes from the
 * style found through the default style key set in the static constructor. The instance
 * constructor copies this class's Foreground into the badge foreground and icon fill once. Each
 * CLR property is a plain wrapper over GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Torsalor.Windows.Controls
{
	public class IconButton : Button
	{
		/// <summary>
		/// Reference-typed properties registered with a null callback and no explicit default start
		/// out null until a style, binding or caller sets them.
		/// </summary>
		public static readonly DependencyProperty ImageGeometryProperty = DependencyProperty.Register("ImageGeometry", typeof(Geometry), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty ImageBrushProperty = DependencyProperty.Register("ImageBrush", typeof(Brush), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty ImagePenProperty = DependencyProperty.Register("ImagePen", typeof(Pen), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		/// <summary>
		/// The NaN default follows the WPF convention that a Width or Height of NaN means automatic
		/// sizing, so an unset icon size leaves sizing to layout if a template binds it there.
		/// </summary>
		public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(IconButton), new PropertyMetadata(double.NaN));
		public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(IconButton), new PropertyMetadata(double.NaN));
		/// <summary>
		/// With no explicit default, the value-type default applies; default(Matrix) is the
		/// identity matrix, so an unset ImageMatrix leaves the geometry untransformed.
		/// </summary>
		public static readonly DependencyProperty ImageMatrixProperty = DependencyProperty.Register("ImageMatrix", typeof(Matrix), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		/// <summary>
		/// default(GridLength) has value 0 and unit type Auto, so an unset TextHeight means an
		/// auto-sized row rather than a zero-height one.
		/// </summary>
		public static readonly DependencyProperty TextHeightProperty = DependencyProperty.Register("TextHeight", typeof(GridLength), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		/// <summary>
		/// Registered with IconButton as owner, this is a separate property from the Foreground
		/// inherited from Control. The CLR property below hides the inherited one, so code that
		/// sets IconButton.Foreground does not change Control.Foreground.
		/// </summary>
		public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty BadgeContentProperty = DependencyProperty.Register("BadgeContent", typeof(object), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty BadgeFontFamilyProperty = DependencyProperty.Register("BadgeFontFamily", typeof(FontFamily), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty BadgeFontSizeProperty = DependencyProperty.Register("BadgeFontSize", typeof(double), typeof(IconButton), new PropertyMetadata(double.NaN));
		public static readonly DependencyProperty BadgeForegroundProperty = DependencyProperty.Register("BadgeForeground", typeof(Brush), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty WarningBadgeProperty = DependencyProperty.Register("WarningBadge", typeof(bool), typeof(IconButton), new PropertyMetadata(false));
		public static readonly DependencyProperty WarningBadgeBrushProperty = DependencyProperty.Register("WarningBadgeBrush", typeof(Brush), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty WarningBadgeBorderBrushProperty = DependencyProperty.Register("WarningBadgeBorderBrush", typeof(Brush), typeof(IconButton), new PropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// The casts in these getters hold because the dependency property system only stores
		/// values of the registered type, or null for reference types.
		/// </summary>
		public Geometry ImageGeometry
		{
			get
			{
				return (Geometry)GetValue(ImageGeometryProperty);
			}
			set
			{
				SetValue(ImageGeometryProperty, value);
			}
		}

		public Brush ImageBrush
		{
			get
			{
				return (Brush)GetValue(ImageBrushProperty);
			}
			set
			{
				SetValue(ImageBrushProperty, value);
			}
		}

		public Pen ImagePen
		{
			get
			{
				return (Pen)GetValue(ImagePenProperty);
			}
			set
			{
				SetValue(ImagePenProperty, value);
			}
		}

		public double ImageHeight
		{
			get
			{
				return (double)GetValue(ImageHeightProperty);
			}
			set
			{
				SetValue(ImageHeightProperty, value);
			}
		}

		public double ImageWidth
		{
			get
			{
				return (double)GetValue(ImageWidthProperty);
			}
			set
			{
				SetValue(ImageWidthProperty, value);
			}
		}

		public Matrix ImageMatrix
		{
			get
			{
				return (Matrix)GetValue(ImageMatrixProperty);
			}
			set
			{
				SetValue(ImageMatrixProperty, value);
			}
		}

		public GridLength TextHeight
		{
			get
			{
				return (GridLength)GetValue(TextHeightProperty);
			}
			set
			{
				SetValue(TextHeightProperty, value);
			}
		}

		public Brush Foreground
		{
			get
			{
				return (Brush)GetValue(ForegroundProperty);
			}
			set
			{
				SetValue(ForegroundProperty, value);
			}
		}

		/// <summary>
		/// Typed as object, so the badge can hold text, a number or an element, and the getter
		/// needs no cast.
		/// </summary>
		public object BadgeContent
		{
			get
			{
				return GetValue(BadgeContentProperty);
			}
			set
			{
				SetValue(BadgeContentProperty, value);
			}
		}

		public FontFamily BadgeFontFamily
		{
			get
			{
				return (FontFamily)GetValue(BadgeFontFamilyProperty);
			}
			set
			{
				SetValue(BadgeFontFamilyProperty, value);
			}
		}

		public double BadgeFontSize
		{
			get
			{
				return (double)GetValue(BadgeFontSizeProperty);
			}
			set
			{
				SetValue(BadgeFontSizeProperty, value);
			}
		}

		public Brush BadgeForeground
		{
			get
			{
				return (Brush)GetValue(BadgeForegroundProperty);
			}
			set
			{
				SetValue(BadgeForegroundProperty, value);
			}
		}
		public bool WarningBadge
		{
			get
			{
				return (bool)GetValue(WarningBadgeProperty);
			}
			set
			{
				SetValue(WarningBadgeProperty, value);
			}
		}

		public Brush WarningBadgeBrush
		{
			get
			{
				return (Brush)GetValue(WarningBadgeBrushProperty);
			}
			set
			{
				SetValue(WarningBadgeBrushProperty, value);
			}
		}

		public Brush WarningBadgeBorderBrush
		{
			get
			{
				return (Brush)GetValue(WarningBadgeBorderBrushProperty);
			}
			set
			{
				SetValue(WarningBadgeBorderBrushProperty, value);
			}
		}

		/// <summary>
		/// Overriding the default style key makes WPF look up the theme style keyed by IconButton
		/// instead of Button's. Without it the control would use the plain Button style, which
		/// ignores all of these properties.
		/// </summary>
		static IconButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
		}

        /// <summary>
        /// Foreground is copied once into BadgeForeground and ImageBrush, not bound, so later
        /// Foreground changes do not reach them. The copies are current values, not local ones,
        /// so style setters and markup for those two properties still apply.
        /// </summary>
        public IconButton()
        {
            SetCurrentValue(BadgeForegroundProperty, Foreground);
            SetCurrentValue(ImageBrushProperty, Foreground);
        }
    }
}
