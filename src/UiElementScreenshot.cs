/*
 * Saves a WPF element as a PNG at an integer zoom. The element is painted through a visual brush
 * into a scaled drawing, rendered to a bitmap, encoded and written to the destination's local
 * path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FileJuggler
{
    public class UiElementScreenshot
    {
        private UIElement element;
        private Uri destination;

        public UiElementScreenshot(UIElement element, Uri destination)
        {
            this.element = element;
            this.destination = destination;
        }

        public void SnapShotPng(int zoom = 1)
        {
            double actualHeight = element.RenderSize.Height;
            double actualWidth = element.RenderSize.Width;
            
            // The pixel size is the render size times zoom, truncated. For example, a 300.5 by 200
            // element at zoom 2 gives a 601 by 400 bitmap at 96 DPI.
            double renderHeight = actualHeight * zoom;
            double renderWidth = actualWidth * zoom;

            var targetBitmap = new RenderTargetBitmap((int) renderWidth, (int) renderHeight, 96, 96, PixelFormats.Pbgra32);
            
            var sourceBrush = new VisualBrush(element);

            var drawingVisual = new DrawingVisual();
            
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // The rectangle is drawn at the element's own size, and this scale enlarges it to
                // fill the zoomed bitmap.
                drawingContext.PushTransform(new ScaleTransform(zoom,zoom));
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
            }

            targetBitmap.Render(drawingVisual);
            
            var PngBitmapEncoder = new PngBitmapEncoder();
            PngBitmapEncoder.Frames.Add(BitmapFrame.Create(targetBitmap));

            // FileMode.Create replaces any existing file at that path.
            using (var fileStream = new FileStream(destination.LocalPath, FileMode.Create, FileAccess.Write))
            {
                PngBitmapEncoder.Save(fileStream);
            }
        }
    }
}
