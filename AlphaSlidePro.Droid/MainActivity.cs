/*
 * Starts Forms, registers the speech and interstitial services, then loads App onto a Screen; Main
 * feeds that screen console lines until input ends.
 */
using System;
using System.IO;
using Guzzles;
using Xamarin.Forms;

namespace AlphaSlidePro.Droid
{
    public class MainActivity
    {
        public static Screen OnCreate(TextWriter output)
        {
            Forms.Init();
            DependencyService.Register<ITextToSpeech, TextToSpeech>();
            DependencyService.Register<IAdInterstitial, AdInterstitial>();
            return Screen.LoadApplication(new App(), output);
        }

        static void Main()
        {
            OnCreate(Console.Out).Run(Console.In);
        }
    }
}
