/*
 * Declares WPF attached properties a button style can read: a three-step Size that defaults to
 * Medium, and five brushes for hover and pressed looks that default to null. Each property is a
 * static DependencyProperty registered against ButtonAssist, with a Get and Set pair that reads or
 * writes the value on any DependencyObject. This lets XAML set them as ButtonAssist.Name on an
 * element.
 */
using System.Windows;
using System.Windows.Media;

namespace valviRel.UI.AttachedProperties
{
    public static class ButtonAssist
    {
        /// <summary>
        /// Within this class, Size resolves to the nested enum below rather than
        /// System.Windows.Size, so this property stores the enum; an element with no value set
        /// reads back Medium.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached("Size", typeof(Size), typeof(ButtonAssist), new PropertyMetadata(Size.Medium));

        public enum Size
        {
            Large,
            Medium,
            Small
        }
        
        /// <summary>
        /// XAML finds attached properties by the Get and Set methods whose suffix matches the
        /// registered name, so renaming one side without the other breaks markup use.
        /// </summary>
        public static void SetSize(DependencyObject element, Size value) => element.SetValue(SizeProperty, value);

        public static Size GetSize(DependencyObject element) => (Size)element.GetValue(SizeProperty);
        
        /// <summary>
        /// The brush properties default to null, so their getters return null on an element where
        /// nothing set them. Plain PropertyMetadata gives no inheritance, so a value on a parent
        /// does not reach its children.
        /// </summary>
        public static readonly DependencyProperty MouseHoverForegroundProperty  =
            DependencyProperty.RegisterAttached("MouseHoverForeground", typeof(Brush), typeof(ButtonAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty MouseHoverBackgroundProperty =
            DependencyProperty.RegisterAttached("MouseHoverBackground", typeof(Brush), typeof(ButtonAssist), new PropertyMetadata(null));
        
        public static readonly DependencyProperty MouseHoverBorderBrushProperty =
            DependencyProperty.RegisterAttached("MouseHoverBorderBrush", typeof(Brush), typeof(ButtonAssist), new PropertyMetadata(null));
        
        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.RegisterAttached("PressedBackground", typeof(Brush), typeof(ButtonAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty PressedBorderBrushProperty =
            DependencyProperty.RegisterAttached("PressedBorderBrush", typeof(Brush), typeof(ButtonAssist), new PropertyMetadata(null));
        
        public static void SetMouseHoverForeground(DependencyObject element, Brush value) => element.SetValue(MouseHoverForegroundProperty, value);

        public static Brush GetMouseHoverForeground(DependencyObject element) => (Brush)element.GetValue(MouseHoverForegroundProperty);

        public static void SetMouseHoverBackground(DependencyObject element, Brush value) => element.SetValue(MouseHoverBackgroundProperty, value);

        public static Brush GetMouseHoverBackground(DependencyObject element) => (Brush)element.GetValue(MouseHoverBackgroundProperty);
        
        public static void SetMouseHoverBorderBrush(DependencyObject element, Brush value) => element.SetValue(MouseHoverBorderBrushProperty, value);

        public static Brush GetMouseHoverBorderBrush(DependencyObject element) => (Brush)element.GetValue(MouseHoverBorderBrushProperty);

        public static void SetPressedBackground(DependencyObject element, Brush value) => element.SetValue(PressedBackgroundProperty, value);

        public static Brush GetPressedBackground(DependencyObject element) => (Brush)element.GetValue(PressedBackgroundProperty);
        
        public static void SetPressedBorderBrush(DependencyObject element, Brush value) => element.SetValue(PressedBorderBrushProperty, value);

        public static Brush GetPressedBorderBrush(DependencyObject element) => (Brush)element.GetValue(PressedBorderBrushProperty);
    }
}
