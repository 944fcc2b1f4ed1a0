/*
 * Draws a small black triangle near the right edge of a column header to show sort direction;
 * Descending picks the downward shape.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace FileJuggler.ViewModels
{
	internal class ListViewSortAdorner : Adorner
	{
		/// <summary>
		/// Path geometries 7 wide and 4 high, parsed once and shared by all instances.
		/// </summary>
		private static Geometry ascGeometry =
				Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

		private static Geometry descGeometry =
				Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

		public bool Descending { get; set; }

		public ListViewSortAdorner(UIElement element)
			: base(element)
		{
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// Elements narrower than 20 are left without an arrow.
			if (AdornedElement.RenderSize.Width < 20)
				return;

			// Puts the triangle 15 units from the right edge and centres it vertically: width 100
			// and height 25 give an offset of (85, 10).
			TranslateTransform transform = new TranslateTransform
					(
							AdornedElement.RenderSize.Width - 15,
							(AdornedElement.RenderSize.Height - 5) / 2
					);
			drawingContext.PushTransform(transform);

			Geometry geometry = Descending ? descGeometry : ascGeometry;
			drawingContext.DrawGeometry(Brushes.Black, null, geometry);

			drawingContext.Pop();
		}
	}
}
