/*
 * Runs one board-size level of the sliding-word puzzle, and SetXuzzlePage must be called after
 * construction to build the page, load that size's word list, restore saved points and word
 * position, and create the tiles. The squares grid and emptyRow/emptyCol hold the board state that
 * every move reads and changes, always through ShiftIntoEmpty and AnimateSquare. A tap or swipe
 * starts a game when none is running; otherwise it slides tiles and checks for a win. A win adds
 * points, saves progress and shuffles the next word. Size changes set each tile's size and place
 * it by its Row and Col, while isBusy drops input during shuffles and animations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Plugin.SimpleAudioPlayer;
using System.IO;
using AlphaSlidePro;

namespace Guzzles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoardPage : ContentPage
    {
        /// <summary>
        /// Root layout of the page; its SizeChanged event drives tile sizing and placement.
        /// </summary>
        StackLayout stackLayout;
        /// <summary>
        /// Holds only XuzzleSquare children, because the layout loops cast every child to
        /// XuzzleSquare.
        /// </summary>
        AbsoluteLayout absoluteLayout;
        Button randomizeButton;
        Label timeLabel;
        /// <summary>
        /// Board grid indexed [row, col]; the empty cell holds null, and a tile's Index equals row
        /// * NUM + col when it sits in its solved place.
        /// </summary>
        XuzzleSquare[,] squares = new XuzzleSquare[NUM, NUM];
        /// <summary>
        /// Position of the empty cell, which starts at the bottom-right corner and moves to each
        /// tile's old place after AnimateSquare.
        /// </summary>
        int emptyRow = NUM - 1;
        int emptyCol = NUM - 1;
        /// <summary>
        /// Static, so the board size set by CreateWordList is shared by every BoardPage instance,
        /// not only this one.
        /// </summary>
        static int NUM = 3;
        /// <summary>
        /// Tile edge length in layout units; stays 0 until the first size change with a positive
        /// width and height.
        /// </summary>
        double squareSize;
        /// <summary>
        /// Set while a shuffle, slide or win runs, so taps and Play presses are ignored until it
        /// clears.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// True between a shuffle and a win; the timer callback returns it, so the timer stops once
        /// it turns false.
        /// </summary>
        bool isPlaying;
        Label LblMsg;
        Label LblPoint;
        int points = 0;
        Label LblLevel;
        /// <summary>
        /// Board-size text such as "4x4", used as the prefix of the storage keys for points and
        /// word position.
        /// </summary>
        String strLevel;
        /// <summary>
        /// Letters the tiles show in the solved order; a square takes the character at its own
        /// index.
        /// </summary>
        string winText = "CONGRATULATIONS_YOU_WON__";
        String LevelTxt = "Level: 3x3";

        /// <summary>
        /// Applause player, replaced on each win and paused or resumed as the page disappears or
        /// reappears.
        /// </summary>
        ISimpleAudioPlayer player;
        GameItem gameItem;
        /// <summary>
        /// Words for the current board size, taken from the "default" category of the loaded table.
        /// </summary>
        List<GameItem> WordList; //Our Table
        string settingFile = Path.Combine(UtilityClasses.SettingFolder, "guzzles_settings.ini");

        /// <summary>
        /// Two click-sound players, so a second sound can play while the first one is still busy.
        /// </summary>
        ISimpleAudioPlayer SoundEffectplayer;
        ISimpleAudioPlayer SoundEffectplayer2;
        
        /// <summary>
        /// Position in WordList of the current word; it is restored from storage and advanced on
        /// each win.
        /// </summary>
        int gameIndex = 0;
        PraiseLibrary.EzStorageCls storage;
        /// <summary>
        /// Set only for unlicensed users, and ShowInterstitialAd checks it for null before use.
        /// </summary>
        IAdInterstitial adInterstitial;
         
        public BoardPage()
        {
            InitializeComponent();
        }
        public void SetXuzzlePage(GameItem passedItem)
        {
            // InitializeBoard adds tiles to this layout, so it must be created before the word
            // list and the board are set up below.
            absoluteLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            SetupToolbar();

            // Background image chosen by the app's pro flag.
            if (App.isPro == true)
            {
                BackgroundImageSource = "bg2.png";
            }
            else
            {
                BackgroundImageSource = "bg_blue.jpg";
            }

            // PostPoint reads from this storage, so it has to exist before PostPoint runs below.
            storage = new PraiseLibrary.EzStorageCls(settingFile);

            if (!App.isLicensed)
            {
                UtilityClasses.Log("AdsView needs to be redefined.");
                adInterstitial = DependencyService.Get<IAdInterstitial>();
            }

            randomizeButton = new Button
            {
                Text = "Start New Game",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            randomizeButton.Clicked += OnRandomizeButtonClicked;

            Button TestButton = new Button
            {
                Text = "Test Win",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            TestButton.Clicked += async (sender, e) => { await TestButton_Clicked(sender, e); };

            LblMsg = new Label
            {
                Text = "Tap the Square to move in empty.",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            //Points
            LblPoint = new Label
            {
                Text = " 0 PT(s)",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // CreateWordList writes this label's text, so the label must exist before that call.
            LblLevel = new Label
            {
                Text = LevelTxt,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            timeLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            StackLayout tlStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Children = {
                    timeLabel, new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Children = { LblPoint,LblMsg, LblLevel} }
                }
            };

            stackLayout = new StackLayout()
            {
                Children = { tlStack, absoluteLayout, randomizeButton, TestButton }
            };
            // CreateWordList sets strLevel and NUM, which PostPoint and InitializeBoard then need,
            // and PostPoint must run before the board is built so the saved gameIndex picks the
            // starting word.
            CreateWordList(passedItem);
            PostPoint();
            if (WordList != null && WordList.Count > 0)
            {
                // A completed level saves an index past its last word, so it starts over.
                if (gameIndex >= WordList.Count)
                    gameIndex = 0;
                gameItem = WordList[gameIndex];
                InitializeBoard(gameItem.word, "CONGRATULATIONS_YOU_WON__");
            }
            else
            {
                // Fallback when no words loaded: with NUM 3 the board uses only the first 8
                // letters, A to H.
                InitializeBoard("ABCDEFGHIJKLMNOPQRSTUVWXYZ", "CONGRATULATIONS_YOU_WON__");
            }

            // Tiles have no position until this handler runs, because InitializeBoard only adds
            // them to the layout.
            stackLayout.SizeChanged += OnStackSizeChanged;
            // Accomodate iPhone status bar.
            this.Padding = new Thickness(0, Device.RuntimePlatform == Device.iOS ? 20 : 0, 0, 0);
            // Build the page.
            this.Content = stackLayout;

            //so sound effect does not overlap
            SoundEffectplayer = PlaySoundThread("r2d2.mp3", false,false,.7);
            // Both players load without playing and without looping, so the click sounds are ready
            // before the first move.
            SoundEffectplayer2 = PlaySoundThread("ready.mp3", false, false, .5);
        }
        private void SetupToolbar()
        {
            ToolbarItem tbImg = new ToolbarItem()
            {
                Text = " " + App.AppName+" "
            };
            ToolbarItems.Add(tbImg);
            // Icons are left null on iOS, so the toolbar shows the text there instead.
            ToolbarItem playTlBar = new ToolbarItem() { Text = "Play", IconImageSource = (Device.RuntimePlatform == Device.iOS) ? null : "play_100.png" };
            playTlBar.Clicked += (sender, e) => { OnRandomizeButtonClicked(sender,e); };
            ToolbarItem hintTlBar = new ToolbarItem() { Text = "Hint", IconImageSource = (Device.RuntimePlatform == Device.iOS) ? null : "light_bulb.png" };
            // Shows the word, plus its hint or question when one exists; it does nothing before a
            // word is loaded.
            hintTlBar.Clicked += (c, e) =>
            {
                //hint DisplayAlert
                if (gameItem != null)
                {
                    if (!string.IsNullOrWhiteSpace(gameItem.hintOrQuestion))
                    {
                        DisplayAlert("Solve this: " + gameItem.word, gameItem.hintOrQuestion, "OK");
                    }
                    else
                    {
                        DisplayAlert("Hint", "Solve this: " + gameItem.word, "OK");
                    }
                }
            };
            ToolbarItems.Add(hintTlBar);
            // The app-name item is added first, then Hint, then Play, which sets their order in
            // the toolbar.
            ToolbarItems.Add(playTlBar);
            ToolbarItem voiceTlBar = new ToolbarItem() { Text = "Speak" ,IconImageSource= (Device.RuntimePlatform==Device.iOS)?null: "voicerecognitionscanfilled_100.png" };
            voiceTlBar.Clicked += (c, e) =>
            {
                UtilityClasses.Log("voiceTlBar.Clicked about to call Speech...");
                if (gameItem != null)
                {
                    // A missing or failing text-to-speech service is caught here and reported to
                    // the user instead of ending the handler.
                    try
                    {
                        DependencyService.Get<ITextToSpeech>().Speak(gameItem.word);
                        UtilityClasses.Log("voiceTlBar.Clicked  called Speech for gameItem: " + gameItem.word);
                    }
                    catch (Exception ex)
                    {
                        UtilityClasses.Log("voiceTlBar.Clicked  called Speech failed : " + ex.ToString());
                        string alertText = "Sorry, it seems your Speech To Text is not setup or working, I am Unable to Speak the word.";
                        DisplayAlert("Speech To Text Not Working", alertText, "OK");
                    }
                }
            };
            // The Speak item is added only on platforms other than iOS.
            if (Device.RuntimePlatform!=Device.iOS)
            {
                this.ToolbarItems.Add(voiceTlBar);
            }
        }

        /// <summary>
        /// Repeatedly slides along the empty column toward row i and checks for a win after each
        /// move; CheckRegardless lets the check run even when no game is active.
        /// </summary>
        private async Task TestButton_Clicked(object sender, EventArgs e)
        {
            for (int i = 0; i < gameItem.word.Length; i++)
            {
                await ShiftIntoEmpty(i, emptyCol, 25);
                try
                {
                    if (await CheckForWin(true)) break;
                }
                catch (Exception ex)
                {
                    UtilityClasses.Log("CheckWin Failed. " + ex.ToString());
                }
            }
        }
        /// <summary>
        /// Creates the player at once but loads the file on a new thread, so the returned player
        /// may not have its sound loaded yet when the caller first uses it.
        /// </summary>
        private ISimpleAudioPlayer PlaySoundThread(string filename, bool PlayNow = true, bool Loop = true, double volume = .5)
        {
            ISimpleAudioPlayer aPlayer = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

            Thread aThread = new Thread(
                () =>
                {
                    try
                    {
                        // Load, Loop and Volume are set before Play so a sound played at once uses
                        // the requested settings.
                        aPlayer.Load(GetStreamFromFile(filename));
                        aPlayer.Loop = Loop;
                        aPlayer.Volume = volume;
                        if (PlayNow == true)
                        {
                            aPlayer.Play();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any load or play failure on the thread is only logged, because an
                        // exception there would have no caller to reach.
                        UtilityClasses.Log("PlaySoundThread () failed with filename " + filename + "\n" + ex.ToString());
                    }
                }
                );
            aThread.Start();

            return aPlayer;
        }
        Stream GetStreamFromFile(string filename, string folderName = "sounds")
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;

            // Embedded resource names join the root namespace, folder and file with dots, so
            // "ready.mp3" becomes "AlphaSlidePro.sounds.ready.mp3"; GetManifestResourceStream
            // returns null when no resource has that name.
            return assembly.GetManifestResourceStream("AlphaSlidePro." + folderName + "." + filename);
        }

        //Post saved Points if any
        private void PostPoint()
        {
            // Skips the restore until CreateWordList has set strLevel.
            if (storage != null && strLevel != null)
            {
                // Keys are built as "<level>-points", for example "4x4-points", and each board
                // size keeps its own values.
                var aString = storage.getValue(strLevel + "-points");
                if (aString != null)
                {
                    LblPoint.Text = "PTs: " + aString;
                    // Convert.ToInt32 throws on text that is not a whole number, so the saved
                    // values must stay numeric.
                    points = Convert.ToInt32(aString);
                }

                // SetXuzzlePage indexes WordList with the saved word position right after this
                // call, from the first word again once the level is completed.
                aString = storage.getValue(strLevel + "-gameIndex");
                if (aString != null)
                {
                    gameIndex = Convert.ToInt32(aString);
                }
            }
        }
        //Our Input for our Managed Array which represents our board here
        private void CreateWordList(GameItem aPassedItem)
        {
            // Picks the word file and board size from the level text, for example "4x4" gives
            // english_15.txt and a 4 by 4 board, and any unknown text falls back to 3x3.
            string filePath = "english_8.txt";
            LevelTxt = "Level: " + aPassedItem.word;
            strLevel = aPassedItem.word;
            LblLevel.Text = LevelTxt;

            switch (aPassedItem.word)
            {
                case "3x3":
                    filePath = "english_8.txt";
                    NUM = 3;
                    // Eight letters fit the 8 tiles of a 3x3 board, whereas the longer default
                    // text covers the larger boards.
                    winText = "CONGRATS";
                    break;
                case "4x4":
                    filePath = "english_15.txt";
                    NUM = 4;
                    break;
                case "5x5":
                    filePath = "english_25.txt";
                    NUM = 5;
                    break;
                default:
                    filePath = "english_8.txt";
                    NUM = 3;
                    break;
            }
            // Rebuilds the grid and resets the empty cell for the new NUM, since the field
            // initializers used the old size.
            squares = new XuzzleSquare[NUM, NUM];
            emptyRow = NUM - 1;
            emptyCol = NUM - 1;
            WXStorageCls wxStorage = new WXStorageCls(filePath);
            Dictionary<String, List<GameItem>> loadedTable = wxStorage.getCatList();
            if (loadedTable != null && loadedTable.Count > 0)
            {
                // The indexer throws KeyNotFoundException if the table has no "default" category.
                WordList = loadedTable["default"];
                UtilityClasses.Log("CreateWordList()  WordList Count: " + WordList.Count);
            }
            else
            {
                // On failure WordList keeps its earlier value, which is null on a new page, so
                // SetXuzzlePage falls back to the alphabet board.
                UtilityClasses.Log("Unable to obtain table from WordStorage, investigate as to why");
            }
        }
        private void InitializeBoard(string aText = "ABCDEFGHIJKLMNOPQRSTUVWXYZ", string aWinText = "CONGRATULATIONS_YOU_WON__")
        {
            string currentText = aText;
            // An empty or whitespace aWinText keeps the current winText.
            if (!string.IsNullOrWhiteSpace(aWinText))
            {
                winText = aWinText;
            }
            // Text shorter than 9 characters means a 3x3 board, so the long message is swapped for
            // "CONGRATS" to match its 8 tiles.
            if (aText.Length < 9 && aWinText.StartsWith("CONGRATU"))
            {
                winText = "CONGRATS";
            }

            int labelCount = 0;
            if (absoluteLayout != null)
            {
                // Removes the previous word's tiles before the new set is added.
                absoluteLayout.Children.Clear();
            }
            squares = new XuzzleSquare[NUM, NUM];
            emptyRow = NUM - 1;
            emptyCol = NUM - 1;
            // Both aText and winText need at least NUM * NUM - 1 characters, because each tile
            // reads the character at its running index; a 4x4 board needs 15.
            for (int row = 0; row < NUM; row++)
                for (int col = 0; col < NUM; col++)
                {
                    // Skips the bottom-right cell so it stays the empty space; being the last
                    // cell, the break ends both loops.
                    if (row == NUM - 1 && col == NUM - 1) break;
                    // labelCount equals row * NUM + col here, the Index that CheckForWin expects
                    // at this cell in the solved order.
                    XuzzleSquare square = new XuzzleSquare(currentText[labelCount], winText[labelCount], labelCount)
                    {
                        Row = row,
                        Col = col
                    };
                    TapGestureRecognizer tapped = new TapGestureRecognizer
                    {
                        Command = new Command(OnSquareTapped),
                        CommandParameter = square
                    };
                    square.GestureRecognizers.Add(tapped);
                    // Every swipe direction runs the same handler as a tap, and the move depends
                    // only on where the tile sits relative to the empty cell.
                    SwipeGestureRecognizer swipedLeft = new SwipeGestureRecognizer
                    {
                        Direction = SwipeDirection.Left,
                        Command = new Command(OnSquareTapped),
                        CommandParameter = square
                    };
                    SwipeGestureRecognizer swipedRight = new SwipeGestureRecognizer
                    {
                        Direction = SwipeDirection.Right,
                        Command = new Command(OnSquareTapped),
                        CommandParameter = square
                    };
                    SwipeGestureRecognizer swipedUp = new SwipeGestureRecognizer
                    {
                        Direction = SwipeDirection.Up,
                        Command = new Command(OnSquareTapped),
                        CommandParameter = square
                    };
                    SwipeGestureRecognizer swipedDown = new SwipeGestureRecognizer
                    {
                        Direction = SwipeDirection.Down,
                        Command = new Command(OnSquareTapped),
                        CommandParameter = square
                    };
                    square.GestureRecognizers.Add(swipedLeft);
                    square.GestureRecognizers.Add(swipedRight);
                    square.GestureRecognizers.Add(swipedUp);
                    square.GestureRecognizers.Add(swipedDown);

                    squares[row, col] = square;

                    // Add to the Page.
                    absoluteLayout.Children.Add(square);
                    // Tiles get their bounds later, from OnStackSizeChanged or
                    // ResetSquaresInLayout.
                    labelCount++;
                }
        }
        private async Task CheckOrientationAndDisplayMsg(double w, double h)
        {
            UtilityClasses.Log("CheckOrientationAndDisplayMsg Width: " + w + " Height: " + h);
            // UWP gets no prompt; elsewhere it waits one second and asks for portrait if the
            // layout is wider than tall.
            if (Device.RuntimePlatform == Device.UWP) return;
            await Task.Delay(1000);
            if (w > h)
            {
                await DisplayAlert("Change Orientation", "Please change the device screen orientation to PORTRAIT\n" +
                        "To properly layout the game. Thanks.", "OK");
            }
        }
        /// <summary>
        /// Runs on every size change, so each landscape resize brings back the orientation prompt.
        /// </summary>
        async void OnStackSizeChanged(object sender, EventArgs args)
        {
            double width = stackLayout.Width;
            double height = stackLayout.Height;
            // Skips the calls made before the layout has a real size.
            if (width <= 0 || height <= 0)
                return;
            int diff = Device.RuntimePlatform == Device.UWP ? 30 : 5;
            // Example with width 360, height 640, NUM 4 and diff 5: 360 / 4 - 5 gives 85, so the
            // board is 340 wide and 345 tall.
            squareSize = Math.Min(width, height) / NUM - diff;
            absoluteLayout.WidthRequest = NUM * squareSize;
            absoluteLayout.HeightRequest = NUM * squareSize + diff;

            foreach (XuzzleSquare square in absoluteLayout.Children)
            {
                // Letter size is 40 percent of the tile, and each tile is placed at (Col * size,
                // Row * size).
                square.SetLabelFont(0.4 * squareSize, FontAttributes.Bold);
                AbsoluteLayout.SetLayoutBounds(square,
                    new Rectangle(square.Col * squareSize,
                                  square.Row * squareSize,
                                  squareSize, squareSize));
            }
            await CheckOrientationAndDisplayMsg(width, height);
        }
        async void OnSquareTapped(object parameter)
        {
            // Taps during a running shuffle or slide are dropped instead of being queued.
            if (isBusy)
                return;
            if (!isPlaying)
            {
                if (LblMsg != null)
                    LblMsg.Text = "Please tap on Play to start.";
                // A tap while no game runs starts one instead of moving a tile; the null sender
                // means no button gets disabled.
                OnRandomizeButtonClicked(null, null);
                return;
            }
            // Holds the busy flag until the slide and the win check have both finished.
            isBusy = true;
            XuzzleSquare tappedSquare = (XuzzleSquare)parameter;
            // Shift into empty space.
            try
            {
                await ShiftIntoEmpty(tappedSquare.Row, tappedSquare.Col, 100);
            }
            catch (Exception ex)
            {
                UtilityClasses.Log("Error calling ShiftIntoEmpty() " + ex.ToString());
            }
            SoundEffectplayer?.Play();
            await CheckForWin();
            isBusy = false;
            return;
        }

        /// <summary>
        /// A win means each cell from 0 to NUM * NUM - 2, read in row-major order, holds the tile
        /// with that Index; CheckRegardless allows the check while no game is running.
        /// </summary>
        async Task<bool> CheckForWin(bool CheckRegardless = false)
        {
            //Check for Win and display points & next game
            bool isWinner = false;
            if (isPlaying || CheckRegardless)
            {
                int i = 0;
                // For 3x3, i = 5 maps to row 5 / 3 = 1 and col 5 % 3 = 2; the loop stops at the
                // first empty or misplaced cell.
                for (; i < NUM * NUM - 1; i++)
                {
                    int row = i / NUM;
                    int col = i % NUM;
                    XuzzleSquare square = squares[row, col];

                    if (square == null || square.Index != i)
                    {
                        break;
                    }
                }
                // Only a full pass leaves i at NUM * NUM - 1, which is 8 on a 3x3 board.
                if (i == NUM * NUM - 1)
                {
                    player?.Dispose();
                    player = PlaySoundThread("ApplauseModerate2.mp3",true,false,.65);
                    isWinner = true;
                    // Clearing isPlaying stops the running timer at its next tick and makes later
                    // taps start a new game.
                    isPlaying = false;
                    points = points + 2;
                    LblPoint.Text = points + " PTs";
                    if (storage != null)
                    {
                        await DoWinAnimation(4001);
                    }
                    gameIndex++;
                    // Points and the advanced gameIndex are saved together, so a reopened level
                    // resumes at the next word with its score.
                    storage.setMyValue(strLevel + "-points", points.ToString(), false);
                    storage.setMyValue(strLevel + "-gameIndex", gameIndex.ToString(), true);
                    if (player != null)
                    {
                        player.Play();
                    }
                    //INITialize board to next game
                    if (WordList != null && gameIndex < WordList.Count)
                    {
                        gameItem = WordList[gameIndex];
                        // DoWinAnimation cleared isBusy; taps and Play wait for the next shuffle.
                        isBusy = true;
                        await Task.Delay(400);
                        // Builds the next word's tiles, and ResetSquaresInLayout places them at
                        // once with the current tile size, since no size change follows.
                        InitializeBoard(gameItem.word, "CONGRATULATIONS_YOU_WON__");
                        ResetSquaresInLayout(null);
                        await Task.Delay(1200);
                        // ShowInterstitialAd returns early for licensed or pro users, so together
                        // the ad shows only when both flags are false.
                        if (!App.isLicensed || !App.isPro)
                        {
                            ShowInterstitialAd();
                        }
                        // Shuffles the new board and starts a new timer.
                        OnRandomizeButtonClicked(null, null);
                    }
                    else
                    {
                        // Reached when gameIndex passes the last word; the board stays solved
                        // until a new game starts.
                        string congratsText = "Good Job, you seem to have completed the entire Level\n" +
                            "Now Go back and choose another Challenge.\n" +
                            "You are a WINNER!";
                        await DisplayAlert("Level Completed", congratsText, "OK");
                    }
                }
            }
            return isWinner;
        }

        /// <summary>
        /// Repeats the placement from OnStackSizeChanged without recomputing squareSize.
        /// </summary>
        private void ResetSquaresInLayout(string txt)
        {
            foreach (XuzzleSquare square in absoluteLayout.Children)
            {
                square.SetLabelFont(0.4 * squareSize, FontAttributes.Bold);
                AbsoluteLayout.SetLayoutBounds(square,
                    new Rectangle(square.Col * squareSize,
                                  square.Row * squareSize,
                                  squareSize, squareSize));
            }
        }
        /// <summary>
        /// A tile moves only when it shares a row or column with the empty cell; every tile between
        /// them slides one step toward the empty cell, starting with the nearest.
        /// </summary>
        async Task ShiftIntoEmpty(int tappedRow, int tappedCol, uint length = 100)
        {
            int inc, endCol;
            // Shift horizontally.
            if (tappedRow == emptyRow && tappedCol != emptyCol)
            {
                // Example: empty at col 3 and tapped col 0 give inc -1 and endCol -1, so cols 2, 1
                // and 0 each slide right and the empty cell ends at col 0.
                inc = Math.Sign(tappedCol - emptyCol);
                endCol = tappedCol + inc;

                for (int col = emptyCol + inc; col != endCol; col += inc)
                {
                    await AnimateSquare(emptyRow, col, emptyRow, emptyCol, length);
                }
            }
            // Shift vertically.
            else if (tappedCol == emptyCol && tappedRow != emptyRow)
            {
                inc = Math.Sign(tappedRow - emptyRow);
                // endCol holds the stop row for the vertical case.
                endCol = tappedRow + inc;

                for (int row = emptyRow + inc; row != endCol; row += inc)
                {
                    await AnimateSquare(row, emptyCol, emptyRow, emptyCol, length);
                }
            }
        }

        /// <summary>
        /// Callers always pass the empty position as newRow and newCol, and the target rectangle is
        /// built from emptyRow and emptyCol.
        /// </summary>
        async Task AnimateSquare(int row, int col, int newRow, int newCol, uint length)
        {
            // The source cell must hold a tile; ShiftIntoEmpty only visits cells between the empty
            // one and the tapped one.
            XuzzleSquare animaSquare = squares[row, col];
            Rectangle rect = new Rectangle(squareSize * emptyCol, squareSize * emptyRow,
                                           squareSize, squareSize);
            await animaSquare.LayoutTo(rect, length);
            // The grid and the tile's Row and Col change only after the animation ends, and the
            // vacated cell becomes the new empty one.
            squares[newRow, newCol] = animaSquare;
            animaSquare.Row = newRow;
            animaSquare.Col = newCol;
            squares[row, col] = null;
            emptyRow = row;
            emptyCol = col;
        }

        async void OnRandomizeButtonClicked(object sender, EventArgs args)
        {
            // A press during a shuffle or win is dropped; internal calls check isBusy themselves.
            if (isBusy && sender != null)
                return;
            // Only a Button sender is disabled while shuffling; toolbar items and internal calls
            // pass something else.
            if (sender != null && sender is Button)
            {
                ((Button)sender).IsEnabled = false;
            }
            Random rand = new Random();
            LblMsg.Text = "Tap the Square to move in empty.";
            //Extra Challenge for these levels
            if (gameItem != null && gameItem.word != null)
            {
                LblMsg.Text = "Solve This: " + gameItem.word;
            }
            // Blocks taps while the shuffle moves the tiles, and stops the last game's timer.
            isBusy = true;
            isPlaying = false;
            if (player != null && player.IsPlaying == true)
            {
                // Stops leftover applause from the last win before the next round.
                player.Stop();
            }
            await SimulateShuffle(rand);
            if (sender != null && sender is Button)
            {
                ((Button)sender).IsEnabled = true;
            }
            isBusy = false;
            //Extra Challenge for these levels
            if (gameItem != null && !string.IsNullOrWhiteSpace(gameItem.hintOrQuestion))
            {
                await DisplayAlert("Solve this: " + gameItem.word, gameItem.hintOrQuestion, "OK");
            }
            DateTime startTime = DateTime.Now;
            timeLabel.Text = "";
            // Each tick adds half a second before cutting the time to whole seconds, which rounds
            // the shown time to the nearest second.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                TimeSpan ts = DateTime.Now - startTime + TimeSpan.FromSeconds(0.5);
                ts = new TimeSpan(ts.Hours, ts.Minutes, ts.Seconds);
                if (isPlaying)
                    timeLabel.Text = ts.ToString("t");
                return isPlaying;
            });

            // Set after the timer starts, whose first tick comes a second later, so the timer sees
            // true and keeps running.
            isPlaying = true;
        }

        /// <summary>
        /// Mixes the board with real slides, a vertical one then a horizontal one per round, 27
        /// rounds by default, so the result can always be solved; a random pick matching the empty
        /// cell's own row or column moves nothing.
        /// </summary>
        async Task SimulateShuffle(Random rand, int loop = 27, int delay = 25)
        {
            await Task.Delay(delay);
            for (int i = 0; i < loop; i++)
            {
                await ShiftIntoEmpty(rand.Next(NUM), emptyCol, 25);
                await Task.Delay(40);
                //Avoid first instantiation of player so it doesnt overlap.
                if (SoundEffectplayer != null && SoundEffectplayer.IsPlaying == false)
                {
                    SoundEffectplayer.Play();
                }
                else if (SoundEffectplayer2 != null && SoundEffectplayer2.IsPlaying == false)
                {
                    SoundEffectplayer2.Play();
                }
                await ShiftIntoEmpty(emptyRow, rand.Next(NUM), 25);
            }
        }
        /// <summary>
        /// Runs each tile's win animation in row-major order, waits TaskDelay milliseconds, then
        /// runs a second pass with the flag set to true.
        /// </summary>
        async Task DoWinAnimation(int TaskDelay = 1700)
        {
            randomizeButton.IsEnabled = false;
            // Blocks taps until both passes have finished.
            isBusy = true;
            for (int i = 0; i < 2; i++)
            {
                foreach (XuzzleSquare square in squares)
                {
                    if (square != null)
                    {
                        await square.AnimateWinAsync(i == 1);
                    }
                }
                if (i == 0)
                {
                    await Task.Delay(TaskDelay);
                }
            }
            randomizeButton.IsEnabled = true;
            isBusy = false;
        }
        /// <summary>
        /// Remembers that applause was paused by OnDisappearing, so OnAppearing resumes it only in
        /// that case.
        /// </summary>
        bool wasPlaying;
        protected override void OnDisappearing()
        {
            if (player != null)
            {
                if (player.IsPlaying)
                {
                    player.Pause();
                    wasPlaying = true;
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (wasPlaying == true && player != null)
            {
                player.Play();
                wasPlaying = false;
            }
            // On Android each appearance loads an ad, and a failing ad service is only logged.
            if (Device.RuntimePlatform == Device.Android)
            {
                try
                {
                    DependencyService.Get<IAdInterstitial>().LoadAd();
                }
                catch (Exception ex)
                {
                    UtilityClasses.Log("Call DependencyService.Get<IAdInterstitial>().LoadAd() Failed: " + ex.ToString());
                }
            }
        }
        /// <summary>
        /// Shows an ad only for users who are neither licensed nor pro, and only on Android.
        /// </summary>
        private void ShowInterstitialAd()
        {
            if (App.isLicensed || App.isPro)
            {
                return;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                try
                {
                    if (adInterstitial!=null)
                    {
                        adInterstitial.ShowAd();
                    }
                }
                catch (Exception ex)
                {
                    UtilityClasses.Log("Call DependencyService.Get<IAdInterstitial>().ShowAd() Failed: " + ex.ToString());
                }
            }
        }
    }
}
