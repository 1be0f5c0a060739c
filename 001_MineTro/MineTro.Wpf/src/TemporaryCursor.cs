using System;
using System.Windows;
using System.Windows.Input;

namespace MineTro.Wpf
{
    public static class TemporaryCursor
    {
        /// <summary>
        /// Shows cursor over the element until the returned object is disposed, which puts the
        /// element's former cursor back: using (this.UseTemporaryCursor(Cursors.Wait)) { ... }
        /// </summary>
        public static IDisposable UseTemporaryCursor(this FrameworkElement element, Cursor cursor)
        {
            return new Restorer(element, cursor);
        }

        sealed class Restorer : IDisposable
        {
            FrameworkElement element;
            Cursor previous;

            public Restorer(FrameworkElement element, Cursor cursor)
            {
                this.element = element;
                previous = element.Cursor;
                element.Cursor = cursor;
                Mouse.UpdateCursor();
            }

            public void Dispose()
            {
                if (element == null)
                    return;
                element.Cursor = previous;
                element = null;
                Mouse.UpdateCursor();
            }
        }
    }
}
