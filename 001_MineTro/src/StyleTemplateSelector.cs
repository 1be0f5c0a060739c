/*
 * Chooses the data template for a Style item by its StyleType: the shape or background template
 * set on the selector. Line styles, other types and non-Style items get null.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using MineTro.Data.Styles;
using Style = MineTro.Data.Styles.Style;

namespace MineTro {
  public class StyleTemplateSelector : DataTemplateSelector {
    public override DataTemplate SelectTemplate(object item, DependencyObject container) {
      if (item != null && item is Style) {
        Style style = item as Style;
        switch (style.Type) {
          case StyleType.Shape:
            return this.ShapeTemplate;
          case StyleType.Background:
            return this.BackgroundTemplate;
          case StyleType.Line:
            return null;
        }
      }
      return null;
    }
    public DataTemplate ShapeTemplate { get; set; }
    public DataTemplate BackgroundTemplate { get; set; }
  }
}
