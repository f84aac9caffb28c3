/*
 * A templated control that displays an icon chosen by its Kind. The path strings for every kind
 * live in one dictionary built by IconDataFactory.Create on first use and shared by all instances.
 * Whenever Kind changes or a template is applied, the control looks its kind up in that dictionary
 * and writes the result to the read-only Data property. A kind with no entry leaves Data null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace valviRel.UI.Controls
{
    public class Icon : Control
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to IconKind.SyneNor, and the callback runs only when Kind changes from that
        /// default.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(IconKind), typeof(Icon), 
            new PropertyMetadata(IconKind.SyneNor, _KindPropertyChangedCallback));
        
        /// <summary>
        /// The key stays private, so only this class can write Data, and outside code can only read
        /// or bind to it.
        /// </summary>
        private static readonly DependencyPropertyKey _dataPropertyKey = 
            DependencyProperty.RegisterReadOnly(
                "Data", typeof(string), typeof(Icon),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DataProperty = _dataPropertyKey.DependencyProperty;
        

        #endregion
        
        /// <summary>
        /// Lazy builds the dictionary once, on first access, and in its default mode only one
        /// thread runs the factory.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<IconKind, string>> _dataIndex =
            new Lazy<IReadOnlyDictionary<IconKind, string>>(IconDataFactory.Create);
        
        #region Lifecycle

        /// <summary>
        /// Points the default style key at this type, so the theme style for Icon supplies its
        /// template.
        /// </summary>
        static Icon()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Icon),
                new FrameworkPropertyMetadata(typeof(Icon)));
        }
        
        private static void _KindPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((Icon) dependencyObject)._UpdateData();
        }
        
         #endregion
         
         #region Properties
         
         public IconKind Kind
         {
             get { return (IconKind) GetValue(KindProperty); }
             set { SetValue(KindProperty, value); }
         }
         
         [TypeConverter(typeof(GeometryConverter))]
         public string Data
         {
             get { return (string) GetValue(DataProperty); }
             private set { SetValue(_dataPropertyKey, value); }
         }
         
         #endregion

         #region Methods

         /// <summary>
         /// Also refreshes Data here, because a control left on the default Kind never receives a
         /// change callback.
         /// </summary>
         public override void OnApplyTemplate()
         {
             base.OnApplyTemplate();
             _UpdateData();
         }

         private void _UpdateData()
         {
             string definition = null;
             // On a miss, TryGetValue sets definition to null, so a stale path is not kept.
             _dataIndex.Value?.TryGetValue(Kind, out definition);
             Data = definition;
         }

         #endregion
    }
}
