/*
 * Draws a 2-unit, half-transparent navy marker over a TreeViewItem to show where a dragged item
 * will land: a top line for Above, a bottom line for Below, and a full outline for Inside.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FileJuggler_NotNull = FileJuggler.Annotations.NotNullAttribute;

namespace FileJuggler.Controls
{
    public class RuleTreeViewDragAdorner : Adorner
    {
        public RuleTreeViewDragAdorner([FileJuggler_NotNull]TreeViewItem adornedElement)
            : base(adornedElement)
        {
            // Starts as Above until the drag code sets another position.
            AdornerPosition = DropPosition.Above;
        }

        /// <summary>
        /// A plain property, so setting it does not redraw by itself; the new position appears only
        /// on the next render.
        /// </summary>
        public DropPosition AdornerPosition { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Covers the item's full rendered size, including any child rows it currently shows.
            Rect adornedElementRect = new Rect(AdornedElement.RenderSize);

            SolidColorBrush renderBrush = new SolidColorBrush(Colors.Navy){Opacity = 0.5};
            Pen renderPen = new Pen(renderBrush, 2);

            switch (AdornerPosition)
            {
                case DropPosition.Above:
                    drawingContext.DrawLine(renderPen, adornedElementRect.TopLeft, adornedElementRect.TopRight);
                    break;
                case DropPosition.Below:
                    drawingContext.DrawLine(renderPen, adornedElementRect.BottomLeft, adornedElementRect.BottomRight);
                    break;
                case DropPosition.Inside:
                    //render a box
                    drawingContext.DrawLine(renderPen, adornedElementRect.TopLeft, adornedElementRect.TopRight);
                    drawingContext.DrawLine(renderPen, adornedElementRect.BottomLeft, adornedElementRect.BottomRight);
                    drawingContext.DrawLine(renderPen, adornedElementRect.TopLeft, adornedElementRect.BottomLeft);
                    drawingContext.DrawLine(renderPen, adornedElementRect.TopRight, adornedElementRect.BottomRight);
                    break;
                // Any other position draws nothing.
                default:
                    break;
            }
        }

    }
}
