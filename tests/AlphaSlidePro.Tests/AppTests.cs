using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AlphaSlidePro.Droid;
using Guzzles;
using Plugin.InAppBilling;
using Plugin.LatestVersion;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlphaSlidePro.Tests
{
    // Each test starts the Android head as its MainActivity does and presses what a user would.
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put back the unpaid store after a test installs PaidBilling.
        /// </summary>
        static readonly IInAppBilling Unpaid = CrossInAppBilling.Current;
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Replaced on each Start; the helpers render and press on the latest one.
        /// </summary>
        Screen screen;

        // The settings file goes to the tests' own folder, set before App first asks for it.
        [ModuleInitializer]
        internal static void UseOwnDataFolder() =>
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("alphaslide").FullName);

        public AppTests()
        {
            // The file sits under the folder UseOwnDataFolder chose, so deleting it makes each
            // test start without saved settings.
            File.Delete(App.settingFile);
            // Static fields outlive a test in the same process, so they are reset by hand.
            App.isLicensed = false;
            App.isSoundOn = true;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            // The last start's purchase and update checks end before the next test's settings.
            Thread.Sleep(500);
            // Undoes PaidBilling so the next test's launch sees the unpaid store again.
            CrossInAppBilling.Current = Unpaid;
            ((LatestVersionImplementation)CrossLatestVersion.Current).StoreVersion = null;
        }

        [Fact]
        public void Start_ShowsHomeWithToolbarStartButtonsAndAdBanner()
        {
            Start();
            // Waits until the home page has appeared before the exact checks below read it once.
            Until(() => Shows("(ad banner YOUR_ANDROID_ADMOB_UNIT_ID)"));

            Assert.True(Shows("Toolbar: AlphaSlide | Share | Music ON"));
            // The \n checks that the progress label is the element rendered right after the
            // button, as Render writes one line per element.
            Assert.True(Shows("[ Start Basic Level 3x3 ]\nStart to play to see your progress here."));
            Assert.True(Shows("[ Start Level 4x4 ]") && Shows("[ Start Level 5x5 ]") && Shows("[ Remove Ads ]"));
            Assert.Equal(Color.FromHex("2E9AFE"), ((NavigationPage)Application.Current.MainPage).BarBackgroundColor);
        }

        [Theory]
        [InlineData("Start Basic Level 3x3", "Level: 3x3", "ELEPHANT ")]
        [InlineData("Start Level 4x4", "Level: 4x4", "CHARACTERISTICS ")]
        [InlineData("Start Level 5x5", "Level: 5x5", "SLOW_AND_STEADY_WINS_RAC ")]
        public void StartButtons_OpenTheirBoardWithTheFirstWordOfTheirList(string button, string level, string tiles)
        {
            Start(button);

            Until(() => Shows(level));
            // Reading order with a space for the empty cell: 3x3 gives 8 letters and one space,
            // 5x5 gives 24 letters and one space.
            Assert.Equal(tiles, Board());
        }

        [Fact]
        public void Play_ShufflesAsksTheWordAndRunsTheTimer()
        {
            // Play is pressed twice to check that a press during the shuffle is ignored.
            Start("Start Basic Level 3x3", "Play", "Play");

            Answer("Solve this: ELEPHANT");
            Assert.NotEqual("ELEPHANT ", Board());
            // Reads the page's private player fields by reflection, so these names must match the
            // fields of the game page.
            Assert.True(Playing("SoundEffectplayer") && Playing("SoundEffectplayer2"));
            // The clock text only appears after the timer has ticked, which proves it runs.
            Until(() => Shows("0:00:02"));
            // The second press came during the shuffle, so it was dropped and asked nothing.
            Assert.Null(screen.Alert);
        }

        [Fact]
        public void Tap_MovesATileInLineWithTheEmptyCellAndNoOther()
        {
            Start("Start Basic Level 3x3", "Play");
            Answer("Solve this: ELEPHANT");
            // The space's index is the empty cell number; for example 8 means row 2, column 2.
            int empty = Board().IndexOf(' ');
            var tiles = Tiles;
            // A tile sharing neither row nor column with the empty cell, e.g. at (0,0) when the
            // empty cell is (2,2).
            var across = tiles.First(t => t.Row != empty / 3 && t.Col != empty % 3);
            // A tile one step from the empty cell, the distance over rows plus columns being
            // exactly 1.
            var beside = tiles.First(t => Math.Abs(t.Row - empty / 3) + Math.Abs(t.Col - empty % 3) == 1);
            string before = Board();

            screen.Do("tap " + (across.Row * 3 + across.Col));
            // Checked without waiting, since Tap runs the tile's command on this thread and a
            // refused move changes nothing.
            Assert.Equal(before, Board());
            screen.Do("tap " + (beside.Row * 3 + beside.Col));
            // The neighbour ends up at the empty cell's number once its move completes.
            Until(() => beside.Row * 3 + beside.Col == empty);
            Assert.True(Shows(" 0 PT(s)"));
        }

        [Fact]
        public void TestWin_SavesTwoPointsShowsAnAdAndShufflesTheNextWord()
        {
            Start("Start Basic Level 3x3", "Test Win");

            Answer("Solve this: KEYBOARD");
            Assert.True(Shows("2 PTs"));
            // The settings file must hold exactly these two lines: the win's 2 points and the next
            // word index, 1.
            Assert.Equal(new[] { "3x3-points=2", "3x3-gameIndex=1" }, File.ReadAllLines(App.settingFile));
            var ads = (AdInterstitial)DependencyService.Get<IAdInterstitial>();
            Assert.Equal((1, 1), (ads.Loaded, ads.Shown));
        }

        [Fact]
        public void Win_OnTheLastWordAddsToSavedPointsAndCompletesTheLevel()
        {
            // Seeds 4 points and word index 2, the last 3x3 word; a win then gives 4 + 2 = 6
            // points and index 3.
            File.WriteAllLines(App.settingFile, new[] { "3x3-points=4", "3x3-gameIndex=2" });
            Start("Start Basic Level 3x3");
            Assert.Equal("SUNLIGHT ", Board());
            screen.Do("Test Win");

            Answer("Level Completed");
            Assert.Equal(new[] { "3x3-points=6", "3x3-gameIndex=3" }, File.ReadAllLines(App.settingFile));

            // A new launch after the completed level opens the first word again.
            Start("Start Basic Level 3x3");
            Assert.Equal("ELEPHANT ", Board());
        }

        [Fact]
        public void Hint_ShowsTheWordAndItsHint()
        {
            Start("Start Basic Level 3x3", "Hint");

            Until(() => screen.Alert?.Title == "Solve this: ELEPHANT");
            Assert.Equal("The largest animal that lives on land", screen.Alert.Message);
        }

        [Fact]
        public void Speak_SaysTheWord_OrTellsWhenSpeechFails()
        {
            Start("Start Basic Level 3x3", "Speak");
            // Read with no wait, so the press must reach the speech service before Do returns.
            Assert.Equal("ELEPHANT", ((TextToSpeech)DependencyService.Get<ITextToSpeech>()).LastSpoken);

            // Replaces the registered speech with one that throws, so the page has to turn the
            // failure into an alert.
            DependencyService.RegisterSingleton<ITextToSpeech>(new BrokenSpeech());
            screen.Do("Speak");
            Until(() => screen.Alert?.Title == "Speech To Text Not Working");
        }

        [Fact]
        public void Home_ShowsThePointsSavedForEachBoard()
        {
            File.WriteAllLines(App.settingFile, new[] { "3x3-points=6", "4x4-points=4" });
            Start();

            // No 5x5 points are seeded, so only the 3x3 and 4x4 labels show numbers.
            Until(() => Shows("6 Points.  Play to increase your points\n[ Start Level 4x4 ]\n4 Points.  Play to increase your points"));
        }

        [Fact]
        public void Music_TogglesAndIsRememberedAtTheNextStart()
        {
            Start();
            Until(() => Playing("player"));
            screen.Do("Music ON");
            // Checked right after the press, so stopping the player happens within the press.
            Assert.False(Playing("player"));
            // The setting is written some time after the press, hence Until.
            Until(() => Shows("Music OFF") && Saved("MusicSetting=False"));

            Start();
            // A fresh launch shows the toolbar item from the saved setting.
            Until(() => Shows("Toolbar: AlphaSlide | Share | Music OFF"));
        }

        [Fact]
        public void Share_ReachesEssentials_AndPrivacyPolicyCatchesAMissingBrowser()
        {
            Start("Privacy Policy", "Share");

            // Xamarin.Essentials' netstandard build has no Share: reaching it is the phone's part.
            Until(() => Printed("[error] NotImplementedInReferenceAssemblyException") == 1);
            // Leaves time for any later error before counting that exactly one was printed, none
            // of it from Privacy Policy.
            Thread.Sleep(200);
            Assert.Equal(1, Printed("[error]"));
        }

        [Fact]
        public void AppName_OpensTheStore_AndANewerStoreVersionOffersTheUpdate()
        {
            Start("AlphaSlide");
            Until(() => Printed("[store] opening the store page") == 1);
            // With StoreVersion unset, the store matches the installed version, so after the check
            // no update alert may appear.
            Thread.Sleep(300);
            Assert.Null(screen.Alert);

            ((LatestVersionImplementation)CrossLatestVersion.Current).StoreVersion = new Version(999, 0);
            Start();
            Answer("New Version", "Yes");
            Until(() => Printed("[store] opening the store page") == 2);
        }

        [Fact]
        public void RemoveAds_Unpaid_CancelsAndTheBannerStays()
        {
            Start();
            // Waits for the launch's licence check to save before buying, so its write cannot
            // follow the purchase's.
            Until(() => Saved("isLicensed=false"));
            screen.Do("Remove Ads");

            Answer("Purchase Canceled");
            Assert.True(Shows("[ Remove Ads ]") && Shows("(ad banner"));
            Assert.False(App.isLicensed);
        }

        [Fact]
        public void RemoveAds_Paid_LicensesAndTheAdsGoFromTheNextStart()
        {
            CrossInAppBilling.Current = new PaidBilling();
            Start();
            Until(() => Saved("isLicensed=false"));
            screen.Do("Remove Ads");

            // The paid purchase raises an alert with an empty title, answered with OK.
            Answer("");
            Until(() => !Shows("[ Remove Ads ]") && Saved("isLicensed=true"));
            Start();
            Until(() => Shows("[ Start Basic Level 3x3 ]"));
            Thread.Sleep(300);
            // The sleep gives the launch's licence check time to hide the banner and button before
            // they are checked.
            Assert.False(Shows("(ad banner") || Shows("[ Remove Ads ]"));
            Assert.True(App.isLicensed);
        }

        void Start(params string[] presses)
        {
            // Each call is a fresh launch with a new App and Screen; Do returns before the async
            // work a press starts has finished.
            screen = MainActivity.OnCreate(output);
            foreach (string press in presses)
                screen.Do(press);
        }

        void Until(Func<bool> done)
        {
            // 400 looks 50 ms apart give about 20 seconds before the test fails with the screen
            // and log.
            for (int look = 0; look < 400; look++)
            {
                try
                {
                    if (done())
                        return;
                }
                catch (Exception)
                {
                    // The page changed while it was read: look again.
                }
                Thread.Sleep(50);
            }
            Assert.Fail("Timed out. The screen:\n" + screen.Render() + "\nPrinted:\n" + output);
        }

        bool Shows(string text) => screen.Render().Contains(text);

        /// <summary>
        /// Matches a whole line, so "isLicensed=false" does not match "isLicensed=falsey".
        /// </summary>
        static bool Saved(string setting) => File.Exists(App.settingFile) && File.ReadAllLines(App.settingFile).Contains(setting);

        static Page Current => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        // Whether the current page's player of that name plays: only a loaded sound does.
        static bool Playing(string player)
        {
            Page page = Current;
            var field = page.GetType().GetField(player, BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ISimpleAudioPlayer)field.GetValue(page)).IsPlaying;
        }

        /// <summary>
        /// Regex.Escape makes brackets such as "[error]" match literally; counts cover everything
        /// this test's writer received.
        /// </summary>
        int Printed(string text) => Regex.Matches(output.ToString(), Regex.Escape(text)).Count;

        void Answer(string title, string answer = "OK")
        {
            Until(() => screen.Alert?.Title == title);
            screen.Do(answer);
        }

        /// <summary>
        /// The board is the single AbsoluteLayout in the page's StackLayout; Single throws if there
        /// is none or more than one, which Until treats as not ready.
        /// </summary>
        static List<XuzzleSquare> Tiles =>
            ((StackLayout)((ContentPage)Current).Content).Children.OfType<AbsoluteLayout>().Single().Children.Cast<XuzzleSquare>().ToList();

        // The board's letters in reading order, a space for the empty cell.
        static string Board()
        {
            var tiles = Tiles;
            // One cell is always empty, so tiles plus one is a square: 8 gives 3, 15 gives 4, 24
            // gives 5.
            int num = (int)Math.Round(Math.Sqrt(tiles.Count + 1));
            return string.Concat(Enumerable.Range(0, num * num).Select(cell =>
                tiles.FirstOrDefault(t => t.Row * num + t.Col == cell) is XuzzleSquare tile ? ((Label)tile.Content).Text : " "));
        }

        class BrokenSpeech : ITextToSpeech
        {
            /// <summary>
            /// Throws on every call so the page's error path for speech is reached.
            /// </summary>
            public void Speak(string text) => throw new InvalidOperationException("No speech engine");
        }

        // The store as it answers a user who pays: the purchase goes through and is restored.
        class PaidBilling : IInAppBilling
        {
            readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

            public bool InTestingMode { get; set; }
            public Task<bool> ConnectAsync(bool enablePendingPurchases) => Task.FromResult(true);
            public Task DisconnectAsync() => Task.CompletedTask;
            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases);

            /// <summary>
            /// Records the purchase as Purchased, so a later launch's GetPurchasesAsync finds it;
            /// returns the first recorded purchase.
            /// </summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                purchases.Add(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased });
                return Task.FromResult(purchases[0]);
            }
        }
    }
}
