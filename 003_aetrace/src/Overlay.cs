/*
 * OverlayContainer places all of its children at the same origin and sizes itself to the largest
 * child. Overlay keeps its layers in a private OverlayContainer. ActiveLayerIndex makes one layer
 * opaque and enabled, and every other layer transparent and disabled. When the template is
 * applied, a ContentPresenter and the layer panel are stacked inside the template's
 * PART_OverlaidContainer decorator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace aetrace
{
	// オーバーレイコンテナ
	public class OverlayContainer : Panel
	{
		protected override Size MeasureOverride(Size availableSize)
		{
			var desiredSize = new Size();

			// The size is the largest width and the largest height, not their sum.
			Children.OfType<UIElement>().ToList().ForEach(child =>
			{
				// 子要素のサイズを計る
				child.Measure(availableSize);

				// 必要なサイズをstackpanel相当に
				desiredSize = new Size
				{
					Width = Math.Max(child.DesiredSize.Width, desiredSize.Width),
					Height = Math.Max(child.DesiredSize.Height, desiredSize.Height)
				};
			});

			return desiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Every child is given the whole area, at least its desired size.
			var width = Math.Max(finalSize.Width, DesiredSize.Width);
			var height = Math.Max(finalSize.Height, DesiredSize.Height);

			// オーバーレイコンテナの範囲は引数で与えられた大きさ
			Children.OfType<UIElement>().ToList()
				.ForEach(child => child.Arrange(new Rect(0, 0, width, height)));

			return finalSize;
		}
	}

	// オーバーレイコントロール
	public class Overlay : Control
	{
		public static readonly DependencyProperty ActiveLayerIndexProperty = DependencyProperty.Register(
			nameof(ActiveLayerIndex), typeof(int), typeof(Overlay),
				new PropertyMetadata(-1, OnActiveContentOverlayProperty));

		Panel panel = new OverlayContainer();
		public UIElementCollection Children { get { return panel.Children; } }

		public int ActiveLayerIndex
		{
			get { return (int)GetValue(ActiveLayerIndexProperty); }
			set { SetValue(ActiveLayerIndexProperty, value); }
		}

		protected static void OnActiveContentOverlayProperty(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var overlay = d as Overlay;

			if (null == overlay) return;
			if (e.NewValue == e.OldValue) return;

			// Visibility is reapplied only when the index changes; layers added afterward keep
			// their own Opacity and IsEnabled until then.
			overlay.SetVisibility();
		}

		protected void SetVisibility()
		{
			// インデックスによるopacity/IsEnabled制御
			for (var i = 0; i < panel.Children.Count; i++)
			{
				var c = panel.Children[i];
				var o = ActiveLayerIndex == i;

				// Opacity 0 keeps the layer's layout space; IsEnabled false stops it from taking
				// input.
				c.Opacity = (o ? 1.0 : 0.0);
				c.IsEnabled = o;
			}
		}

		// 子にContentPresenterを設置する。
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A template without this part gets no layers attached.
			var part = GetTemplateChild("PART_OverlaidContainer") as Decorator;
			if (part != null)
			{
				var t = new ContentPresenter();
				var c = new OverlayContainer();

				// The layer panel leaves the container of an earlier template before it joins this one.
				(panel.Parent as Panel)?.Children.Remove(panel);
				// Added first, so the layer panel draws above the content.
				c.Children.Add(t);
				c.Children.Add(panel);

				part.Child = c;
			}
		}
	}
}
