// Plain stand-in helper (no Android counterpart): main-thread dispatch and the small overlay views of the service stand-ins.
using System;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    internal static class ServiceOverlays
    {
        /// <summary>Runs the action now on the main thread, else posts it there.</summary>
        public static void OnMain(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        public static LinearLayout Panel(params View[] children)
        {
            var panel = new LinearLayout(Application.Context);
            foreach (var child in children)
                panel.AddView(child);
            return panel;
        }

        public static TextView Text(string text) => new TextView(Application.Context) { Text = text };

        public static Button Button(string text, Action click)
        {
            var button = new Button(Application.Context) { Text = text };
            button.Click += (s, e) => click();
            return button;
        }
    }
}
