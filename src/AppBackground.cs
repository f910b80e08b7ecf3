/*
 * SetBackground forwards the view to a private helper, which creates a new Image whose source is a
 * fixed remote URI.
 */
using System;
using Xamarin.Forms;

namespace ProfQuizMobileXF
{
    public static class AppBackground
    {
        public static void SetBackground(View view)
        {
            SetBackground_Mech(view);
        }

        private static void SetBackground_Mech(View view)
        {
            var img = new Image();
            img.Source = ImageSource.FromUri(new Uri("http://xamarin.com/content/images/pages/index/hero-slide.jpg"));
        }
    }
}
