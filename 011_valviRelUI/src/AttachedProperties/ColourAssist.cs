/*
 * Declares eight WPF attached brush properties for state-dependent colours: focus and mouse-over
 * borders, validation-error border and background, item highlight, selected indicator, and
 * disabled background and foreground. Each is registered on ColourAssist with a null default and
 * exposed through a matching static Get and Set pair. Markup or a style can attach a value to any
 * DependencyObject, and a template can read it back.
 */
using System.Windows;
using System.Windows.Media;

namespace valviRel.UI.AttachedProperties
{
    public static class ColourAssist
    {
        /// <summary>
        /// A null default means GetFocusBorder and the other getters return null until something
        /// sets a value, so any consumer that draws with these brushes receives null in that case
        /// and must handle it.
        /// </summary>
        public static readonly DependencyProperty FocusBorderProperty =
            DependencyProperty.RegisterAttached("FocusBorder", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty MouseOverBorderProperty =
            DependencyProperty.RegisterAttached("MouseOverBorder", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        /// <summary>
        /// The registered name string must stay equal to the Get and Set suffix, here
        /// ValidationErrorBorder, or XAML cannot resolve the attached property.
        /// </summary>
        public static readonly DependencyProperty ValidationErrorBorderProperty =
            DependencyProperty.RegisterAttached("ValidationErrorBorder", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty ValidationErrorBackgroundProperty =
            DependencyProperty.RegisterAttached("ValidationErrorBackground", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemHighlightProperty =
            DependencyProperty.RegisterAttached("ItemHighlight", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedIndicatorProperty =
            DependencyProperty.RegisterAttached("SelectedIndicator", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        /// <summary>
        /// Registration uses PropertyMetadata without inheritance flags, so a DisabledBackground
        /// set on a container does not flow down to child elements; each element needs its own
        /// value.
        /// </summary>
        public static readonly DependencyProperty DisabledBackgroundProperty =
            DependencyProperty.RegisterAttached("DisabledBackground", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty DisabledForegroundProperty =
            DependencyProperty.RegisterAttached("DisabledForeground", typeof(Brush), typeof(ColourAssist), new PropertyMetadata(null));

        /// <summary>
        /// Each setter stores the value on the given element only: the static field is shared, but
        /// values live per element, so two controls can hold different brushes for the same
        /// property.
        /// </summary>
        public static void SetFocusBorder(DependencyObject element, Brush value) => element.SetValue(FocusBorderProperty, value);

        public static Brush GetFocusBorder(DependencyObject element) => (Brush)element.GetValue(FocusBorderProperty);

        public static void SetMouseOverBorder(DependencyObject element, Brush value) => element.SetValue(MouseOverBorderProperty, value);

        public static Brush GetMouseOverBorder(DependencyObject element) => (Brush)element.GetValue(MouseOverBorderProperty);

        public static void SetValidationErrorBorder(DependencyObject element, Brush value) => element.SetValue(ValidationErrorBorderProperty, value);

        public static Brush GetValidationErrorBorder(DependencyObject element) => (Brush)element.GetValue(ValidationErrorBorderProperty);

        public static void SetValidationErrorBackground(DependencyObject element, Brush value) => element.SetValue(ValidationErrorBackgroundProperty, value);

        public static Brush GetValidationErrorBackground(DependencyObject element) => (Brush)element.GetValue(ValidationErrorBackgroundProperty);

        public static void SetItemHighlight(DependencyObject element, Brush value) => element.SetValue(ItemHighlightProperty, value);

        public static Brush GetItemHighlight(DependencyObject element) => (Brush)element.GetValue(ItemHighlightProperty);

        public static void SetSelectedIndicator(DependencyObject element, Brush value) => element.SetValue(SelectedIndicatorProperty, value);

        public static Brush GetSelectedIndicator(DependencyObject element) => (Brush)element.GetValue(SelectedIndicatorProperty);

        public static void SetDisabledBackground(DependencyObject element, Brush value) => element.SetValue(DisabledBackgroundProperty, value);

        public static Brush GetDisabledBackground(DependencyObject element) => (Brush)element.GetValue(DisabledBackgroundProperty);

        public static void SetDisabledForeground(DependencyObject element, Brush value) => element.SetValue(DisabledForegroundProperty, value);

        public static Brush GetDisabledForeground(DependencyObject element) => (Brush)element.GetValue(DisabledForegroundProperty);
    }
}
