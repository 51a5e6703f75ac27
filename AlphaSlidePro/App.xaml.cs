/*
 * Sets up the app's theme and first page and holds app-wide static settings. The constructor reads
 * the static isPro flag to choose the theme colors and title, then shows HomePage in a navigation
 * bar using those colors. Other code reads the static fields, the per-platform ad unit and the
 * embedded-resource stream loader through the App type.
 */
using Guzzles;
using Plugin.LatestVersion;
using Plugin.SimpleAudioPlayer;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace AlphaSlidePro
{
    public partial class App : Application
	{
        public static bool isAmazonApp = false;
        public static string AppName = "AlphaSlide";
        
        public static string SkuYearlyAds = "com.alsarix.games.guzzles.ads.yearly";

       
        public static bool isLicensed = false;
        public static bool isPro = false;

        public static bool isSoundOn=true;
        /// <summary>
        /// Built once when the App type is first initialised, from the folder that
        /// UtilityClasses.SettingFolder gives.
        /// </summary>
        public static string settingFile =  Path.Combine(UtilityClasses.SettingFolder, "guzzles_settings.ini");
        public static string privacyURL = "https://alsarix.example/privacy";
        public static string AdmobBannerUnit = "YOUR_ANDROID_ADMOB_UNIT_ID";




        public App ()
		{
			InitializeComponent();
            
            // Assigning a new dictionary drops any resources already loaded, so the two color keys
            // added below are the only entries.
            Application.Current.Resources = new ResourceDictionary();

            // isPro is read here, so it must be set before App is constructed. In the pro case
            // "AlphaSlide" becomes "AlphaSlide PRO".
            if (App.isPro)
            {
                App.isLicensed = App.isPro;    
                App.AppName += " PRO";
                Application.Current.Resources.Add("primaryColor", Color.FromHex("91CA47"));
                Application.Current.Resources.Add("primaryDark", Color.FromHex("6FA22E"));


            }
            else
            {
                Application.Current.Resources.Add("primaryColor", Color.FromHex("2E9AFE"));
                Application.Current.Resources.Add("primaryDark", Color.FromHex("2E64FE"));

            }

            NavigationPage p =   new NavigationPage(new HomePage());
            p.Title = AppName;
            // The cast holds because both branches add primaryColor as a Color.
            p.BarBackgroundColor= (Color)Application.Current.Resources["primaryColor"];
            p.BarTextColor = Color.Black;
            MainPage = p;

        }

        /// <summary>
        /// Any platform other than Android or iOS gets an empty string.
        /// </summary>
        public static string AdmobAdUnit
        {
            get
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    return "YOUR_ANDROID_ADMOB_UNIT_ID";
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    return "YOUR_IOS_ADMOB_UNIT_ID";
                }
                else
                {
                    return "";
                }
            }
        }

      

        public static Stream GetStreamFromFile(string filename , string folderName="sounds")
        {
            
           

            // For example, GetStreamFromFile("click.wav") asks for
            // "AlphaSlidePro.sounds.click.wav". GetManifestResourceStream returns null when no
            // resource has that name.
            return typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("AlphaSlidePro."+folderName+"." + filename);
                
        }

   

        /// <summary>
        /// All three lifecycle hooks are empty.
        /// </summary>
        protected override void OnStart ()
		{
            // Handle when your app starts

        }

        protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
