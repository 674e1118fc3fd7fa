/*
 * Forces pending WPF rendering by synchronously invoking an empty delegate at Render priority on
 * the element's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Shoreline_Tracer_Library
{
    public static class ExtensionMethods
    {
        private static readonly Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
