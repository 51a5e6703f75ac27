/*
 * Runs the game's home screen. The constructor reads the license flag and music setting from an
 * ini-backed EzStorageCls, adds toolbar items for the app name, sharing and music, loads a looping
 * background track, and adds a banner ad unless the user is pro or licensed. Each time the page
 * appears it reloads storage to show best scores saved by the board pages, starts or stops the
 * music, then checks subscriptions and the app version. AdsLicensePurchased and ResetAdsStatus
 * keep App.isLicensed, the stored "isLicensed" value and the remove-ads button in step, and
 * leaving the page stops the music and saves storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using PraiseLibrary;
using Plugin.SimpleAudioPlayer;
using AdCustomView;
using Plugin.InAppBilling;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using AlphaSlidePro;
using Xamarin.Essentials;

namespace Guzzles {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
		/// <summary>
		/// The one background music player, created in the constructor; every handler and lifecycle
		/// method checks it for null before playing or stopping it.
		/// </summary>
		ISimpleAudioPlayer player;
		AdMobView adMobView = null;
		/// <summary>
		/// Shared settings store: loaded in OnAppearing, saved in OnDisappearing, and written by
		/// the music toggle and license changes.
		/// </summary>
		EzStorageCls storage = null;
		ToolbarItem SoundBut;
		IInAppBilling billing = null;
		/// <summary>
		/// Fetched only when no "isLicensed" key is stored; otherwise it stays null and
		/// ShowInterstitialAd does nothing.
		/// </summary>
		IAdInterstitial adInterstitial = null;
		string settingFile = Path.Combine(UtilityClasses.SettingFolder, "guzzles_settings.ini");

		public HomePage ()
		{
			InitializeComponent ();

		    storage = new EzStorageCls(settingFile);

			ButStart4by4.Clicked += ButStart4by4_Clicked;

			// Pro builds ignore the click; the nulls are passed because ButRemoveAdsSub_Clicked
			// does not use its arguments.
			ButRemoveAdsSub.Clicked += async (c, e) => {
				if (AlphaSlidePro.App.isPro)
					return;
				await ButRemoveAdsSub_Clicked(null, null);
			};

			// A stored "true" sets the license and hides the button; a stored "false" leaves
			// App.isLicensed as it was and the button visible; a missing key clears the flag and
			// fetches the interstitial service.
			string licensed = storage.getValue("isLicensed");

			if (licensed != null) {
				if (Convert.ToBoolean(licensed)) {
					AlphaSlidePro.App.isLicensed = true;
					ButRemoveAdsSub.IsVisible = false;
				}
			}
			else {
				AlphaSlidePro.App.isLicensed = false;
				adInterstitial = DependencyService.Get<IAdInterstitial>();
			}

			// Pro builds hide the remove-ads button whatever the license says; other builds get
			// the blue background image.
			if (AlphaSlidePro.App.isPro) {
				ButRemoveAdsSub.IsVisible = false; 
			}
            else { 
				this.BackgroundImageSource = "bg_blue.jpg";
			}

			ToolbarItem AppNameBut = new ToolbarItem();
			AppNameBut.Text = AlphaSlidePro.App.AppName;
			ToolbarItems.Add(AppNameBut);
			// Tapping the app name opens the store page, except in Amazon builds.
			AppNameBut.Clicked += async (c, e) =>
			{
				if (!AlphaSlidePro.App.isAmazonApp)
				{
					await OpenInAppStore();
				}
			};

            // Text that is not "True" or "False" after trimming (case is ignored) is logged, and
            // App.isSoundOn keeps its current value.
            string snd = storage.getValue("MusicSetting");
			if (snd != null)
			{
				try
				{
					AlphaSlidePro.App.isSoundOn = Convert.ToBoolean(snd.Trim());
				}
                catch (Exception er)
                {
					UtilityClasses.Log("Converting snd to bool Failed " + er.ToString());
				}
			}
			SoundBut = new ToolbarItem();
			SoundBut.Text = "Music " + (AlphaSlidePro.App.isSoundOn ? "ON" : "OFF"); 

            var AShareBut = new ToolbarItem {
				Text = "Share"
			};
			ToolbarItems.Add(AShareBut);
			AShareBut.Clicked += async (c, e) => {
				await ShareThisApp();
			};

			ToolbarItems.Add(SoundBut);
			// Flips the global flag, applies it to the player, saves it and relabels the button,
			// so the label, the playback and the stored setting agree after each tap.
			SoundBut.Clicked += (c, e) => {
				AlphaSlidePro.App.isSoundOn = !AlphaSlidePro.App.isSoundOn;
				if (player != null)
				{
					if (AlphaSlidePro.App.isSoundOn)
	                {
		                player.Play();
	                }
	                else if (player.IsPlaying)
	                {
		                player.Stop();
	                }
				}
				storage.setValue("MusicSetting", Convert.ToString(AlphaSlidePro.App.isSoundOn));
				SoundBut.Text = "Music " + (AlphaSlidePro.App.isSoundOn ? "ON" : "OFF");
			};

		    // Loads the track looping at half volume without starting it; OnAppearing starts it
		    // when sound is on.
		    player = PlaySoundThread("ExtinctionLevelEvent.mp3", false, true, 0.5);

		    // Makes sure the settings folder exists so later storage.save calls have a folder to
		    // write to.
		    if (!Directory.Exists(UtilityClasses.SettingFolder))
		    { 
                Directory.CreateDirectory(UtilityClasses.SettingFolder);
			}

            // Only builds that are neither pro nor licensed get the banner.
            if (!AlphaSlidePro.App.isPro && !AlphaSlidePro.App.isLicensed) { 
				setAdView();
			}
		}


		/// <summary>
		/// With verbose set to false, as CheckForPreviousPurchases uses it, a restored license is
		/// applied without an alert. Success sets the flag, stores "true" and hides the button;
		/// failure changes no license state and shows its message only when verbose.
		/// </summary>
		private async Task AdsLicensePurchased (bool isSuccess, bool verbose = true) {

			if (isSuccess)
			{
				if (verbose) {
					await DisplayAlert(String.Empty, "Congratulations, Ads will No longer be displayed in the App up to a Year.", "OK");
				}
				AlphaSlidePro.App.isLicensed = true;
				storage.setValue("isLicensed", "true", true);
				ButRemoveAdsSub.IsVisible = false;
			}
			else
			{
				if (verbose)
					await DisplayAlert(String.Empty, "Sorry the purchase was not successful.", "OK");
			}
		}

		/// <summary>
		/// Always asks for the yearly ads SKU; the returned bool is not used.
		/// </summary>
		private async Task ButRemoveAdsSub_Clicked(object sender, EventArgs e)
		{
			await MakePurchaseSubscription(AlphaSlidePro.App.SkuYearlyAds);
		}

		private async Task OpenInAppStore()
		{
			await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
		}

        /// <summary>
        /// Picks the store link for the platform; UWP only logs, and other platforms do nothing.
        /// </summary>
        private async Task ShareThisApp()
        {
			if (Device.RuntimePlatform == Device.Android)
			{
				await ShareUri("https://play.google.com/store/apps/details?id=com.alsarix.games.alphaslide.pro");
			}
			else if (Device.RuntimePlatform == Device.iOS)
			{
				await ShareUri("https://apps.apple.com/us/app/alpha-slide-pro/id1475110939");
			}
			else if (Device.RuntimePlatform == Device.UWP)
			{
                UtilityClasses.Log("UWP Share to be implemented.");
			}
		}

		public async Task ShareUri(string uri)
		{
			await Share.RequestAsync(new ShareTextRequest
			{
				Uri = uri,
				Title = "Share AlphaSlide Pro with Friends.",
                Subject = "Try AlphaSlide Pro, It is better, No Ads"
			});
		}

		/// <summary>
		/// Skips Amazon builds, and prompts only when the plugin reports that the installed version
		/// is not the latest. Exceptions reach the try/catch in OnAppearing.
		/// </summary>
		private async Task CheckForLatest()
		{
            if (AlphaSlidePro.App.isAmazonApp)
            {
                UtilityClasses.Log("App is set to Amazon exiting check for latest.");
                return;
            }
			bool isLatestVersion = await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion();
			if (!isLatestVersion)
			{
				bool userAnswer = await DisplayAlert("New Version", "There is a new version of this app available. Would you like to update now?", "Yes", "No");
				if (userAnswer)
				{
					await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
				}
			}
		}

		/// <summary>
		/// Repeats the pro/license check so that no caller adds a banner for paying users; the null
		/// check on adMobView stops a second call from adding another banner. Any exception is
		/// swallowed.
		/// </summary>
		private void setAdView () { 

			if (AlphaSlidePro.App.isPro || AlphaSlidePro.App.isLicensed) {
				return;
			}

			try
			{ 

				if (adMobView == null) {

					adMobView = new AdMobView()
					{
						AdUnitId = AlphaSlidePro.App.AdmobAdUnit,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.EndAndExpand,
					};

					if (!AlphaSlidePro.App.isLicensed)
					{
						StackMain.Children.Add(adMobView);
						adMobView.IsVisible = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The player is created on the calling thread and returned at once, while loading the
		/// "sounds" stream, setting loop and volume and the optional Play happen on a new thread.
		/// The returned player may therefore not have loaded yet when it is first used.
		/// </summary>
		private ISimpleAudioPlayer PlaySoundThread(string filename, bool PlayNow = true, bool Loop=true, double volume = 0.5)
		{
			ISimpleAudioPlayer aPlayer = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
			aPlayer.PlaybackEnded += APlayer_PlaybackEnded;
			Thread t = new Thread(() =>
			{
				aPlayer.Load(AlphaSlidePro.App.GetStreamFromFile(filename, "sounds"));
				aPlayer.Loop = Loop;
				aPlayer.Volume = volume;
				if (PlayNow) {
					aPlayer.Play();
				}

			});
			t.Start();
			return aPlayer;

		}

		private void APlayer_PlaybackEnded(object sender, EventArgs e)
		{
			UtilityClasses.Log("APlayer_PlaybackEnded " + e.ToString()); 
		}


		/// <summary>
		/// This button pauses the music, whereas the 3x3 and 4x4 buttons stop it. Each start button
		/// pushes a new BoardPage whose GameItem names the board size, and Navigation?. skips the
		/// push when Navigation is null.
		/// </summary>
		void ButStart5by5_Clicked(object sender, EventArgs e)
		{
			if (player != null)
			{
				player.Pause();
			}
			var newPage = new BoardPage();
			newPage.SetXuzzlePage(new GameItem("5x5", "", "", "Navigation"));
            Navigation?.PushAsync(newPage);
		}

		void ButStart4by4_Clicked(object sender, EventArgs e)
		{
			if (player != null)
			{
				player.Stop();
			}
			var newPage = new BoardPage();
			newPage.SetXuzzlePage(new GameItem("4x4", "", "", "Navigation"));
			Navigation?.PushAsync(newPage);
		}

		/// <summary>
		/// Order: lock portrait through the message, then handle music, then show scores, then
		/// check purchases, then check the version. The async void override means the page does not
		/// wait for these steps.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			MessagingCenter.Send<HomePage>(this, "PreventLandscape");

			if (player != null)
			{
				try
				{
					// Waits 100 ms and then plays; when sound is off, the player is stopped only
					// if it is playing.
					if (AlphaSlidePro.App.isSoundOn)
					{
						await Task.Delay(100);
						player.Play();
					}
					else if (player.IsPlaying)
					{
						player.Stop();
					}
				}
				catch (Exception er)
				{
					UtilityClasses.Log("OnAppearing() error player.Play() " + er.ToString());
				}
			}

			// Reloading picks up best scores that the board pages saved since the last visit,
			// under the keys "3x3-points" and "4x4-points".
			try
			{
				storage.load();
				string BestScore = storage.getValue("3x3-points");
				if (BestScore != null)
				{
					LblForBasic.Text = BestScore + " Points.  Play to increase your points";
				}
				else
				{ 
					// This is a Hack to force the layout to resize
					LblForBasic.Text = LblForBasic.Text;
				}

				BestScore = storage.getValue("4x4-points");
                if (BestScore != null)
                {
					LblFor4by4.Text = BestScore + " Points.  Play to increase your points";
                }
                else
                {
					// With no 4x4 score, clearing the text and putting it back makes the label
					// re-measure, like the 3x3 label above.
					string txt = LblFor4by4.Text;
                    LblFor4by4.Text = "";
					LblFor4by4.Text = txt;
                }
			}
			catch (Exception er)
			{
				UtilityClasses.Log("OnAppearing() error retrieving data " + er.ToString());
			}

			// Runs after the load above: a reset saves this page's list, which must hold what the
			// board pages saved since.
			await CheckForPreviousPurchases();

			try
			{
				await CheckForLatest();
			}
			catch (Exception er)
			{
				UtilityClasses.Log("Error checking for updates " + er.ToString());
			}



		}

		/// <summary>
		/// Stops the music and saves settings; save errors are only logged.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (player != null)
			{
				player.Stop();
			}
			try
			{
				storage.save();
			}
			catch (Exception er)
			{
				UtilityClasses.Log("Storage error " + er.ToString());
			}
		}

		void ButStartBasic_Clicked(object sender, EventArgs e)
		{
			if (player != null)
			{
				player.Stop();
			}
			var newPage = new BoardPage();
			newPage.SetXuzzlePage(new GameItem("3x3", "", "", "Navigation"));
			Navigation?.PushAsync(newPage);
		}

		/// <summary>
		/// Returns early on unsupported platforms and in Amazon or pro builds. For each
		/// subscription with the yearly SKU: Purchased, Restored or PaymentPending grants the
		/// license silently; Canceled shows an alert and then resets; any other state resets. Each
		/// matching entry is handled in turn, so with two entries, Purchased then Canceled, the
		/// final state is unlicensed. An empty list resets; a null list changes nothing.
		/// </summary>
		public async Task CheckForPreviousPurchases()
		{

			await Task.Delay(100);
			if (!CrossInAppBilling.IsSupported) {
				UtilityClasses.Log("Current Platform Not supported");
				return;
            }
            if (AlphaSlidePro.App.isAmazonApp)
            {
                UtilityClasses.Log("In Amazon Mode ");
                return;
			}
			if (AlphaSlidePro.App.isPro) { 
				UtilityClasses.Log("In Pro Mode ");
				return;
			}

			billing = CrossInAppBilling.Current;
			billing.InTestingMode = false;
			if (!await billing.ConnectAsync(true))
			{
				UtilityClasses.Log("Unable to connect, maybe give a msg to user ?");
				return;
			}

			try
			{ 

                // Purchases with any other SKU are ignored.
                IEnumerable<InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                if (purchases != null)
                {
                    var purchaseList = purchases.ToList();
                    if (purchaseList != null && purchaseList.Count > 0)
                    {
                        foreach (InAppBillingPurchase purchase in purchases)
                        {
                            if (purchase.ProductId.Equals(AlphaSlidePro.App.SkuYearlyAds))
                            {              
                                UtilityClasses.Log("We did it !  " + purchase.ProductId + "\nState" + purchase.State.ToString());
                                if (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.Restored || purchase.State == PurchaseState.PaymentPending)
                                {
                                    await AdsLicensePurchased(true, false);
                                }
                                else
                                {
                                    if (purchase.State == PurchaseState.Canceled)
                                    {
                                        await DisplayAlert("Purchase Cancelled", "Your subscription purchase was cancelled.\nYou can purchase a new subscription at any time.\nNote, Ads will show until you purchase a new subscription.", "OK");
                                    }
                                    ResetAdsStatus();
                                }
                            }
                        }
                    }
					else
					{
						ResetAdsStatus();
					}
                }
			}
            catch (Exception er)
            {
				UtilityClasses.Log("Error getting list of purchases. " + er.ToString());
            }
		}

		/// <summary>
		/// Connects, then tries to buy the SKU. A PurchaseAsync exception is logged and leaves
		/// APurchase null, so nothing is shown. Purchased grants the license with an alert,
		/// PaymentPending is only logged, and Canceled shows an alert. Other exceptions show a
		/// generic failure alert, and the finally block disconnects even when the connect call
		/// returned false.
		/// </summary>
		public async Task<bool> MakePurchaseSubscription(string SkuID)
		{
			if (!CrossInAppBilling.IsSupported)
			{
				UtilityClasses.Log("Current Platform Not supported");
				return false;
			}

			bool isSuccess = false;
			try
			{

                billing = CrossInAppBilling.Current;
                if (!await billing.ConnectAsync(true))
                {
                    return false;
                }

                InAppBillingPurchase APurchase=null;
				try
				{
					try
					{ 
	                    APurchase = await billing.PurchaseAsync(SkuID, ItemType.Subscription);
					}
					catch (Exception er)
					{
						UtilityClasses.Log("Purchase Async failed " + er.ToString());
					}

	                if (APurchase != null)
	                {
	                    UtilityClasses.Log("Purchase State " + APurchase.State.ToString());
	                    if (APurchase.State == PurchaseState.PaymentPending)
	                    {
	                        UtilityClasses.Log("Purchase state Pending.");
	                    }
	                    else if (APurchase.State == PurchaseState.Purchased)
	                    {
	                        await AdsLicensePurchased(true,true);
	                    }
	                    if (APurchase.State == PurchaseState.Canceled)
	                    {
	                        await DisplayAlert("Purchase Canceled", "I am sorry the purchase was canceled, you can try another time.", "OK");
	                    }
	                }
				}
				catch (Exception)
				{
					await DisplayAlert(String.Empty, "Sorry, I am unable to complete the purchase.", "OK");
				}
			}
			finally
			{
				await billing.DisconnectAsync();
			}

            return isSuccess;
        }

		/// <summary>
		/// Mirrors the success path of AdsLicensePurchased: it stores "false", clears the flag and
		/// shows the remove-ads button again.
		/// </summary>
		private void ResetAdsStatus()
		{
			storage.setValue("isLicensed", "false", true);
			AlphaSlidePro.App.isLicensed = false;
			ButRemoveAdsSub.IsVisible = true;
		}

		/// <summary>
		/// Shows only for unlicensed, non-pro Android users, and only when the interstitial service
		/// was fetched in the constructor.
		/// </summary>
		private void ShowInterstitialAd()
		{
			if (AlphaSlidePro.App.isLicensed || AlphaSlidePro.App.isPro)
				return ;

			if (Device.RuntimePlatform == Device.Android)
			{
				try
				{
					if(adInterstitial !=null)
						adInterstitial.ShowAd();

				}
				catch (Exception ert)
				{
					UtilityClasses.Log("Call DependencyService.Get<IAdInterstitial>().ShowAd() Failed: " + ert.ToString());
				}
			}
		}

		public async Task OpenBrowser(Uri uri)
		{
			try
			{
				await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
			}
			catch (Exception)
			{
				// An unexpected error occured. No browser may be installed on the device.
			}
		}

		/// <summary>
		/// The privacy URL comes from App.privacyURL; OpenBrowser swallows any failure.
		/// </summary>
		private async void ButPrivacyPolicy_Clicked(object sender, EventArgs e)
		{

			await OpenBrowser(new Uri(AlphaSlidePro.App.privacyURL));
		}
	}
}
