/*
 * Draws the association grid as coloured boxes and turns clicks on it into check/uncheck changes
 * on the view model. On load, it links the horizontal scrolling of the two right scroll viewers
 * and the vertical scrolling of the two bottom ones. It also subscribes to changes of the model's
 * Rows and Header, redrawing the whole grid on each change. A click is mapped to a row and column
 * with the same box size used for drawing, toggles that check box, and redraws at once. The
 * subscription is kept in a captured variable and disposed when the view unloads.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using System;
using System.Collections.Immutable;
using valviRel.UI.ReceptionStreamManagement;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.ReceptionStreamManagement
{
    /// <summary>
    /// Interaction logic for EntityAssociationView.xaml
    /// </summary>
    public partial class EntityAssociationView
    {
        /// <summary>
        /// Each cell is 25 units wide and 20 high; both drawing and hit-testing divide by these, so
        /// changing one changes both together.
        /// </summary>
        private const int _boxWidth = 25;
        private const int _boxHeight = 20;
        public EntityAssociationView()
        {
            InitializeComponent();
            // Stays null until the data-context callback runs, which is why Unloaded disposes it
            // with a null check.
            IDisposable dispose = null;
            Loaded += (sender, args) =>
            {
                TopRightScroll.ScrollToBottom();

                // Sync the scroll position of the two right scrollviewers
                TopRightScroll.ScrollChanged += (o, eventArgs) =>
                    BottomRightScroll.ScrollToHorizontalOffset(TopRightScroll.HorizontalOffset);

                // Each pair of handlers links two viewers both ways; it settles once the offsets
                // match, because ScrollChanged is raised only when an offset actually changes.
                BottomRightScroll.ScrollChanged += (o, eventArgs) =>
                    TopRightScroll.ScrollToHorizontalOffset(BottomRightScroll.HorizontalOffset);

                // Sync the scroll position of the two bottom scrollviewers
                BottomLeftScroll.ScrollChanged += (o, eventArgs) =>
                    BottomRightScroll.ScrollToVerticalOffset(BottomLeftScroll.VerticalOffset);

                BottomRightScroll.ScrollChanged += (o, eventArgs) =>
                    BottomLeftScroll.ScrollToVerticalOffset(BottomRightScroll.VerticalOffset);

                this.WithDataContextOf<EntityAssociationViewModel>(model =>
                {
                    var rows = model.ToObservableChanges(x => x.Rows);
                    var headers = model.ToObservableChanges(x => x.Header);
                    // CombineLatest emits only after both Rows and Header have produced a value,
                    // then on every later change of either; repeated equal pairs are dropped
                    // before a redraw.
                    dispose = rows.CombineLatest(headers, TupleEquatable.Create)
                        .DistinctUntilChangedSafe()
                        .Subscribe(_ => _DrawGridTriColour(SquaresPanel, model));
                    
                });

            };

            
            //Handle user checking/unchecking a box
            var panel = SquaresPanel;
            // Attached once in the constructor; the model is looked up at click time, so a data
            // context set later is still used.
            panel.MouseDown += (o, eventArgs) =>
            {
                this.WithDataContextOf<EntityAssociationViewModel>(model =>
                    _ProcessMouseClick(panel, eventArgs.GetPosition(panel), model));
               
            };
            Unloaded += (sender, args) =>
            {
                dispose?.Dispose();
            };

        }
       
        /// <summary>
        /// Integer division picks the cell: a click at (60, 45) gives column 60/25 = 2 and row
        /// 45/20 = 2; positions outside the model's rows or that row's check boxes are ignored.
        /// </summary>
        private void _ProcessMouseClick(StackPanel panel, Point position, EntityAssociationViewModel model)
        {
           
            var column = (int)(position.X / _boxWidth);
            var row = (int)(position.Y / _boxHeight);
            var rows = model.Rows;
            if (row >= rows.Length || row < 0)
            {
                return;
            }
            var checkBoxes = rows[row].CheckBoxes;
            if (column >= checkBoxes.Length || column < 0)
            {
                return;
            }
            //Change the state on the model
            checkBoxes[column].ChangeChecked();
            //Redraw the whole canvas
            _DrawGridTriColour(panel, model);

        }

        /// <summary>
        /// Replaces the panel's content with one fresh drawing element, so repeated redraws do not
        /// stack old visuals.
        /// </summary>
        private static void _DrawGridTriColour(StackPanel panel, EntityAssociationViewModel model)
        {
            var d = new DrawingVisualElement();
            panel.Children.Clear();
            panel.Children.Add(d);
            var columns = model.Header;
            var rows = model.Rows;
            // Panel width follows the header count while cells follow each row's own check boxes,
            // so the two counts decide what is clickable versus drawn.
            panel.Width = columns.Length * _boxWidth;
            panel.Height = rows.Length * _boxHeight;
            var dc = d.PerformRenderOpen();
            for (var row = 0; row < rows.Length; row++)
            {
                var checkBoxes = rows[row].CheckBoxes;
                for (var column = 0; column < checkBoxes.Length; column++)
                {
                    var checkBox = checkBoxes[column];
                    const int margin = 4;
                    const int marginBottom = 2;
                    // For column 1, row 0 the outer box is at (29, 2) and is 17 by 16; the inner
                    // box is at (30, 3) and is 15 by 14.
                    var x = column * _boxWidth + margin;
                    var y = row * _boxHeight + marginBottom;
                    var width = _boxWidth - margin * 2;
                    var height = _boxHeight - marginBottom * 2;
                    var rect = new Rect(x, y, width, height);
                    dc.DrawRectangle(BrushesHelper.GreyScale.Metal, null, rect);

                    //Border col
                    var rectInner = new Rect(x + 1, y + 1, width - 2, height - 2);

                    // The check box brush is painted over the metal box inset by one unit, leaving
                    // a one-unit metal border.
                    dc.DrawRectangle(checkBox.Brush, null, rectInner);


                }
            }

            // Closing the context commits the drawn content to the visual; shapes added before
            // this call are not shown.
            dc.Close();
        }

        /// <summary>
        /// A FrameworkElement hosting a single DrawingVisual, so the drawing can sit in a panel's
        /// Children; WPF reaches the visual only through the two overrides below.
        /// </summary>
        private class DrawingVisualElement : FrameworkElement
        {
            private readonly VisualCollection _visualChildren;
            private readonly DrawingVisual _drawingVisual;
            public DrawingVisualElement()
            {
                _visualChildren = new VisualCollection(this);
                _drawingVisual = new DrawingVisual();
                _visualChildren.Add(_drawingVisual);
            }

            public DrawingContext PerformRenderOpen() => _drawingVisual.RenderOpen();

            protected override int VisualChildrenCount
            {
                get { return _visualChildren.Count; }
            }

            protected override Visual GetVisualChild(int index)
            {
                // Only index 0 is valid here, since the collection holds just the one visual.
                if (index < 0 || index >= _visualChildren.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                return _visualChildren[index];
            }
        }
    }
}
