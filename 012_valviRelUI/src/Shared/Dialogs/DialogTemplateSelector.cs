/*
 * Chooses the DataTemplate for dialog content: a view model whose direct base type is
 * ViewModelWithView<T> gets WrapperTemplate, which creates a ViewFromViewModel; any other item is
 * matched by exact runtime type against StaticTemplates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Shared.Dialogs
{
    public class DialogTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!_IsViewModelWithView(item))
            {
                // Later templates win when two share a DataType; for a null item this picks the
                // last template whose DataType is not a Type, since both sides compare as null.
                return StaticTemplates.LastOrDefault(t => t.DataType as Type == item?.GetType());
            }

            return WrapperTemplate;
        }

        private static bool _IsViewModelWithView(object item)
        {
            // Only the immediate base type is checked, so a class deriving from a
            // ViewModelWithView<T> subclass falls through to the static lookup.
            return item?.GetType().BaseType?.IsGenericType == true &&
                   item.GetType().BaseType?.GetGenericTypeDefinition() == typeof(ViewModelWithView<>);
        }

        public DataTemplate WrapperTemplate { get; set; } = new DataTemplate
        {
            VisualTree = new FrameworkElementFactory(typeof(ViewFromViewModel)),
        };

        public DataTemplate[] StaticTemplates { get; set; } = Array.Empty<DataTemplate>();
    }
}
