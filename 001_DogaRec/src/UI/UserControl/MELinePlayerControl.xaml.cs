/*
 * Plays local music files, radio library recordings and radio stream URIs through a MediaElement
 * created in code, showing title, elapsed time, length, volume and a seek slider. A play request
 * runs Stop, then InitializeLinePlayer to replace the MediaElement, then setVideoControl for the
 * labels, then Play, which sets the source and starts playback. MediaOpened then switches the
 * buttons and starts a 100 ms timer that copies the position onto the slider. When media ends, the
 * next row of a stored DataView playlist is played if there is one; otherwise the element is
 * rebuilt on the same source and paused, so the play button can restart it. MediaPlayer is null
 * between Stop and the next rebuild, so most members check it first.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DogaRec.Common;
using WpfAnimatedGif;
using Path = System.Windows.Shapes.Path;
using Timer = System.Timers.Timer;

namespace DogaRec.UI.UserControl
{
    /// <summary>
    /// MELinePlayerControl.xaml の相互作用ロジック
    /// </summary>

    public partial class MELinePlayerControl : System.Windows.Controls.UserControl
    {
        //Private defenition
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Replaced by every InitializeLinePlayer call and set to null by Stop; the MediaOpened and
        /// MediaEnded handlers are attached to each new instance.
        /// </summary>
        private MediaElement MediaPlayer;

        /// <summary>
        /// Compared only against "RADIO", in MediaInfoPanel_MouseLeftButtonDown, to pick which
        /// library page to open.
        /// </summary>
        public string mediaType = "music";
        /// <summary>
        /// The last URI given to Play; it is reused to rebuild the player after the end or after
        /// Stop, and to reconnect a radio stream.
        /// </summary>
        public System.Uri nowPlaying;
        public bool isPlaying;
        /// <summary>
        /// When true, Pause stops instead of pausing, and the play button reconnects through
        /// PlayRadio.
        /// </summary>
        public bool isRadio;
        public bool isRtmpRecording = false;
        private bool isSliderDrag = false;
        /// <summary>
        /// Set when media ends with no next playlist row; PlayButton_Click clears it and seeks to
        /// the slider value before playing.
        /// </summary>
        private bool isEndReached = false;

        public string stationName;
        public string servicestation;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler has to
        /// marshal onto the dispatcher; InitializePositionTimer replaces this instance.
        /// </summary>
        private Timer positionTimer = new Timer();
        private Timer checkRadioProgramTitleTimer = new Timer();
        /// <summary>
        /// ChangePosition cancels this source and replaces it on every seek.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        public MELinePlayerControl()
        {
            // Must run first, because the clock, the timers and the slider handlers all touch
            // elements declared in XAML.
            InitializeComponent();
            time();
            InitializePositionTimer();

            try
            {
                // A failure here is logged and construction continues, so MediaPlayer may still be
                // null afterwards.
                InitializeLinePlayer();
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "FFmepgLinePlayerControl.InitializeLinePlayer");
            }

            //Linking
            Dispatcher.ShutdownStarted += OnShutdownStartedLinePlayer;

            //Event Handler
            VolumeSlider.ValueChanged += VolumeSlider_ValueChanged;
            //Loading Volume
            VolumeSlider.Value = Properties.Settings.Default.SoundVolume;
        }

        /// <summary>
        /// Called by CloseButton_Click; it stops playback and hides the main window's LinePlayer
        /// host.
        /// </summary>
        public void Closing()
        {
            Stop();
            mainWindow.LinePlayer.Visibility = Visibility.Hidden;
        }

        private void InitializeLinePlayer()
        {
            // An existing element is stopped and dropped before a new one is built, so only one
            // instance ever holds media.
            if (MediaPlayer != null)
            {
                //Disposing current playing
                try
                {
                    MediaPlayer.Stop();
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "FFmepgLinePlayerControl.InitializeLinePlayer");
                }
                finally
                {
                    MediaPlayer = null;
                }
            }

            //MediaElement Initialization
            try
            {
                // UnloadedBehavior Manual keeps unloading of the element from changing the media
                // state, leaving that to the Play, Pause and Stop calls in this class.
                MediaPlayer = new MediaElement { UnloadedBehavior = MediaState.Manual };

                //Linking
                MediaPlayer.MediaOpened += MediaPlayerPlaying;
                // MediaOpened leads to MediaPlayerPlaying (buttons, position timer, slider range);
                // MediaEnded leads to MediaPlayerStopped (playlist advance or rewind).
                MediaPlayer.MediaEnded += MediaPlayerStopped;
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "UserControl.InitializeLinePlayer");
                ErrorMessage.Show(
                    "メディアプレイヤーの初期化に失敗しました。ライブラリの読み込みが正常に行えていない可能性が考えられます。再インストールやインストール先に変更で症状が改善される可能性があります。");
            }
        }

        /// <summary>
        ///     現在時刻を取得するする
        /// </summary>
        private void time()
        {
            // ラベルにDispatcherTimeの番号取得して表示する
            DispatcherTimer timer = new DispatcherTimer();
            // The DispatcherTimer ticks on the UI thread once a second, so time_Tick can write
            // timeNow directly.
            timer.Tick += new EventHandler(time_Tick);
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();
        }

        /// <summary>
        /// タイマー上で処理する関数（現在時刻の表示）
        /// </summary>
        private void time_Tick(object sender, EventArgs e)
        {
            try
            {
                // HH is the 24-hour clock, for example 14:05:09.
                timeNow.Text = System.DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.time_Tick");
            }
        }

        private void InitializePositionTimer()
        {
            positionTimer = new Timer();
            // 100 ms between slider updates; the timer stays disabled until MediaPlayerPlaying
            // starts it, and Stop, Pause and slider capture stop it again.
            positionTimer.Interval = 100;
            positionTimer.Enabled = false;
            positionTimer.Elapsed += PositionTimer_Elapsed;
        }

        private void PositionTimer_Elapsed(object sender, EventArgs e)
        {
            try
            {
                // Invoke blocks this pool thread until the UI thread has read the position. For
                // example, 3725.4 s becomes 01:02:05, because the fraction is dropped and hh shows
                // only the 0–23 hour part.
                Dispatcher.Invoke(() =>
                {
                    // Stop can clear MediaPlayer between the timer firing and this delegate
                    // running.
                    if (MediaPlayer != null)
                    {
                        TimeLineBar.Value = MediaPlayer.Position.TotalSeconds;
                        var timeSpan = TimeSpan.FromSeconds(TimeLineBar.Value);
                        DurationNowTextBlock.Text = timeSpan.ToString(@"hh\:mm\:ss");
                    }
                });
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.MediaPlayerPlaying");
            }
        }

        /// <summary>
        /// Resets the elapsed label and the slider and shows the given duration text; the slider
        /// Maximum is set later by MediaPlayerPlaying or setDurationFromMediaFile. A mediatype
        /// other than "MUSIC" or "RADIO" keeps the music icon and leaves the panels as they are.
        /// </summary>
        public void setVideoControl(string mediatype, string title, string duration = "")
        {
            try
            {
                //Set Title
                TitleTextBlock.Text = title;

                //Set Duration
                DurationNowTextBlock.Text = "00:00:00";
                TimeLineBar.Value = 0;
                DurationTextBlock.Text = duration;

                //Switch Image
                var uri = new Uri("/Images/player/music.png", UriKind.Relative);
                switch (mediatype)
                {
                    case "MUSIC":
                        uri = new Uri("/Images/player/music.png", UriKind.Relative);
                        musicPanel.Visibility = Visibility.Visible;
                        radioPanel.Visibility = Visibility.Hidden;
                        break;
                    case "RADIO":
                        uri = new Uri("/Images/player/radio.png", UriKind.Relative);
                        musicPanel.Visibility = Visibility.Hidden;
                        radioPanel.Visibility = Visibility.Visible;
                        radioLoading.Visibility = Visibility.Visible;
                        radioIndeterminate.Visibility = Visibility.Hidden;
                        break;
                }
                // BeginInit/EndInit load the icon from the relative resource URI chosen above.
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.EndInit();
                LinePlayerTypeImage.Source = image;
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.setVideoControl");
            }
        }

        /// <summary>
        /// Stop clears MediaPlayer, so InitializeLinePlayer has to run before Play. The play button
        /// stays shown (isPlaying false) until MediaOpened switches it.
        /// </summary>
        public void PlayFile(MusicLibraryItem item, string _mediaType = "MUSIC")
        {
            try
            {
                isRadio = false;
                mediaType = _mediaType;
                Stop();
                
                InitializeLinePlayer();
                // The labels always use "MUSIC"; _mediaType affects only mediaType, which decides
                // the library page.
                setVideoControl("MUSIC", item.title, item.duration);
                isPlaying = false;
                switchPlayButton(isPlaying);
                Play(new Uri(item.filepath));
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// async void, so the try also catches failures after the await. The pause button is shown
        /// at once, and after playback starts the length is read through ffmpeg off the UI thread.
        /// isRadio stays false, so a recording pauses like a file instead of stopping like a
        /// stream.
        /// </summary>
        public async void PlayFile(RadioLibraryItem item, string _mediaType = "RADIO")
        {
            try
            {
                isRadio = false;
                mediaType = _mediaType;
                Stop();

                InitializeLinePlayer();
                setVideoControl("MUSIC", item.title, item.duration);
                isPlaying = true;
                switchPlayButton(isPlaying);
                Play(new Uri(item.filepath));

                // Resumes on the UI thread; setDurationFromMediaFile marshals its own label
                // update.
                await setDurationFromMediaFileAsync(item.filepath);
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "FfmpegLinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// The view and row index last played through PlayListFile; PlayListStep and
        /// MediaPlayerStopped move through it.
        /// </summary>
        private System.Data.DataView playList;
        private int playListIndex;

        /// <summary>
        /// ライブラリの一覧 (DataView) の index 番目から再生する。前後ボタンと再生の終わりで一覧を進む
        /// </summary>
        public void PlayListFile(System.Data.DataView list, int index, string _mediaType = "MUSIC")
        {
            // Rows are read by column name; a missing column or an index outside the view throws,
            // and the catch logs it.
            try
            {
                playList = list;
                playListIndex = index;
                var item = new MusicLibraryItem
                {
                    title = list[index]["title"].ToString(),
                    duration = list[index]["duration"].ToString(),
                    filepath = list[index]["filepath"].ToString(),
                };
                PlayFile(item, _mediaType);
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.PlayListFile");
            }
        }

        /// <summary>
        /// Plays the list's entry step places away; false when there is none.
        /// </summary>
        private bool PlayListStep(int step)
        {
            // With 5 rows and playListIndex 4, a step of 1 gives 5 >= Count and returns false; a
            // step of -1 from 0 gives -1, which also returns false. mediaType is passed on so the
            // current type carries over.
            int index = playListIndex + step;
            if (playList == null || index < 0 || index >= playList.Count)
            {
                return false;
            }
            PlayListFile(playList, index, mediaType);
            return true;
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch below receive an
        /// AccessViolationException, which would otherwise skip managed handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Play(Uri uri)
        {
            // Recorded and the host shown before any attempt, so a failed start still leaves
            // nowPlaying set for the play button.
            nowPlaying = uri;
            mainWindow.LinePlayer.Visibility = Visibility.Visible;

            try
            {
                MediaPlayer.Source = uri;
                // Volume is applied before Play so playback starts at the slider's level.
                SetMediaPlayerVolume();
                MediaPlayer.Play();
                PlayButton.IsEnabled = true;
            }
            catch (AccessViolationException)
            {
                // Retries once on a fresh element; this retry has no catch of its own, so a second
                // failure reaches the caller's try.
                InitializeLinePlayer();
                MediaPlayer.Source = uri;
                SetMediaPlayerVolume();
                MediaPlayer.Play();
                PlayButton.IsEnabled = true;
            }
            catch
            {
                ErrorMessage.Show("エラーが発生しました。再生が行えません。");
                // The button is enabled on every path, so the user can try again.
                PlayButton.IsEnabled = true;
            }
        }

        //Radio用に必要なもの
        public void PlayRadio(Uri address, string title)
        {
            try
            {
                // Shows the pause button before the stream opens. switchPlayButton hides
                // radioLoading, so the next two lines bring the loading indicator back while
                // connecting, and MediaOpened switches it to the indeterminate bar.
                isPlaying = true;
                isRadio = true;
                InitializeLinePlayer();
                setVideoControl("RADIO", title);
                
                radioPanel.Visibility = Visibility.Visible;
                
                switchPlayButton(isPlaying);
                radioLoading.Visibility = Visibility.Visible;
                radioIndeterminate.Visibility = Visibility.Hidden;

                Play(address);
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.PlayRadio");
            }
        }

        /// <summary>
        /// プレイヤーを停止させます。
        /// </summary>
        public void Stop()
        {
            // Clears MediaPlayer and stops both timers but keeps nowPlaying, the playlist and the
            // slider value, so PlayButton_Click can rebuild and resume.
            try
            {
                if (MediaPlayer != null)
                {
                    MediaPlayer.Stop();
                    MediaPlayer = null;
                }

                isRtmpRecording = false;

                isPlaying = false;
                switchPlayButton(isPlaying);

                checkRadioProgramTitleTimer.Stop();
                positionTimer.Stop();
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.Stop");
            }
        }

        /// <summary>
        /// プレイヤーを一時停止させます。
        /// </summary>
        public void Pause()
        {
            // A stream is stopped rather than paused, which clears MediaPlayer, and the play
            // button later reconnects through PlayRadio. A file keeps its position, and the timer
            // stops so the slider freezes.
            isPlaying = false;
            if (MediaPlayer != null)
            {
                try
                {
                    if (isRadio == true)
                    {
                        Stop();
                    }
                    else
                    {
                        MediaPlayer.Pause();
                        positionTimer.Stop();
                    }
                    switchPlayButton(isPlaying);
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "LinePlayerControl.Pause");
                }
            }
        }

        /// <summary>
        /// 再生ボタンと一時停止ボタンの切り替え関数です。
        /// </summary>
        /// <param name="isPlaying"></param>
        private void switchPlayButton(bool isPlaying)
        {
            // Both branches hide radioLoading and show radioIndeterminate, which animates only
            // while playing; a caller that wants the loading indicator must set it after this
            // call.
            try
            {
                if (isPlaying)
                {
                    PauseButton.Visibility = Visibility.Visible;
                    PlayButton.Visibility = Visibility.Hidden;

                    radioLoading.Visibility = Visibility.Hidden;
                    radioIndeterminate.Visibility = Visibility.Visible;
                    radioIndeterminate.IsIndeterminate = true;
                }
                else
                {
                    PauseButton.Visibility = Visibility.Hidden;
                    PlayButton.Visibility = Visibility.Visible;

                    radioLoading.Visibility = Visibility.Hidden;
                    radioIndeterminate.Visibility = Visibility.Visible;
                    radioIndeterminate.IsIndeterminate = false;
                }
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.switchPlayButton");
            }
        }

        /// <summary>
        /// プレイヤーの音量を制御するメソッドです。
        /// </summary>
        private void SetMediaPlayerVolume()
        {
            if (MediaPlayer != null)
            {
                try
                {
                    // The slider value is scaled by 0.005 into MediaElement's 0–1 range, so 100
                    // gives 0.5 and 200 gives 1.0; the setting keeps the truncated integer, for
                    // example 57.8 becomes 57.
                    var volume = VolumeSlider.Value * 0.005;
                    MediaPlayer.Volume = volume;
                    Properties.Settings.Default.SoundVolume = (int)VolumeSlider.Value;
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "LinePlayerControl.SetMediaPlayerVolume");
                }
            }
        }

        /// <summary>
        /// プレイヤーをミュートさせます。
        /// </summary>
        private void Mute(bool isMute)
        {
            // Keeps the MuteButton check state in step with the element; without a player it does
            // nothing.
            if (MediaPlayer != null)
            {
                try
                {
                    if (isMute == true)
                    {
                        MediaPlayer.IsMuted = true;
                        MuteButton.IsChecked = true;
                    }
                    else
                    {
                        MediaPlayer.IsMuted = false;
                        MuteButton.IsChecked = false;
                    }
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "UserControl.Mute");
                }
            }
        }

        /// <summary>
        /// ファイルから時間を取得し、小窓表示に反映させるメソッドです。
        /// </summary>
        /// <param name="filePath"></param>
        private async Task setDurationFromMediaFileAsync(string filePath)
        {
            // The ffmpeg probe runs on the thread pool so the UI stays responsive.
            await Task.Run(() =>
            {
                setDurationFromMediaFile(filePath);
            });
        }

        private void setDurationFromMediaFile(string filePath)
        {
            string duration = null;
            TimeSpan length = TimeSpan.Zero;
            // Any failure in probing or parsing leaves duration null, and the labels keep what
            // setVideoControl set. For example, a parsed "00:03:25.50" gives 205.5 s and the text
            // 00:03:25.
            try
            {
                var ffmpegController = new FfmpegController();
                var movieInfo = ffmpegController.GetVideoInfo(filePath, false, "");
                length = TimeSpan.Parse(movieInfo.duration);
                duration = length.ToString(@"hh\:mm\:ss");
            }
            catch
            {
                // ignored
            }

            if (!string.IsNullOrEmpty(duration))
            {
                try
                {
                    // Runs from a pool thread, so UI elements are reached through Invoke; the
                    // slider range follows the probed length.
                    Dispatcher.Invoke(() =>
                    {
                        DurationTextBlock.Text = duration;
                        TimeLineBar.Maximum = length.TotalSeconds;
                    });
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "LinePlayerControl.setDurationFromMediaFile");
                }
            }
        }

        private void ChangePosition(double position)
        {
            // Each seek cancels the previous token and makes a new one; the new token is passed
            // straight on, so the position is set every time.
            tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
            try
            {
                // Failures such as a null MediaPlayer are swallowed here.
                ChangePositionAsync(position, tokenSource.Token);
            }
            catch
            {
                //ignored
            }
        }

        private void ChangePositionAsync(double position, CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                MediaPlayer.Position = TimeSpan.FromSeconds(position);
            }
        }

        private void MediaPlayerPlaying(object sender, RoutedEventArgs e)
        {
            // Also called directly by PlayButton_Click after Play(); Invoke runs inline when
            // already on the UI thread.
            isPlaying = true;
            try
            {
                Dispatcher.Invoke(() =>
                {
                    switchPlayButton(isPlaying);
                });

                positionTimer.Start();

                // The slider's range is the opened media's length; a live stream has none.
                if (MediaPlayer.NaturalDuration.HasTimeSpan)
                {
                    TimeLineBar.Maximum = MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                }
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.MediaPlayerPlaying");
            }
        }

        private void MediaPlayerStopped(object sender, RoutedEventArgs e)
        {
            // 一覧の次の曲があれば続けて再生する
            if (PlayListStep(1))
            {
                return;
            }

            isPlaying = false;

            //Seekバーを0に戻す
            //進みすぎてラグが発生するから
            isEndReached = true;

            try
            {
                TimeLineBar.Value = 0;

                // Rebuilds the element on the same source and pauses it, so the next play starts
                // from zero at the current volume; for a stream, Pause calls Stop and clears the
                // element again.
                InitializeLinePlayer();
                MediaPlayer.Source = nowPlaying;
                SetMediaPlayerVolume();

                Pause();
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.MediaPlayerStopped");
            }
        }
        private void OnShutdownStartedLinePlayer(object sender, EventArgs e)
        {
            // Stops playback when the application's dispatcher begins shutting down.
            Stop();
        }

        private void mediaElement_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // A stream is reconnected from nowPlaying with the title currently shown.
            if (isRadio == true)
            {
                try
                {
                    PlayRadio(nowPlaying, TitleTextBlock.Text);
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "LinePlayerControl.PlayButton_Click.isRadio1");
                }
            }
            else
            {
                try
                {
                    // When Stop has cleared MediaPlayer, it is rebuilt with the last source
                    // before playing, as MediaPlayerStopped does at the end.
                    if (isEndReached == true || MediaPlayer == null)
                    {
                        // For example, a file stopped at 00:01:30 leaves the slider at 90, so the
                        // rebuilt element seeks to 90 s; after the end the slider is 0, so no seek
                        // happens and playback starts from the beginning.
                        isEndReached = false;
                        if (MediaPlayer == null)
                        {
                            InitializeLinePlayer();
                            MediaPlayer.Source = nowPlaying;
                            SetMediaPlayerVolume();
                        }

                        //ポジショニング
                        if (TimeLineBar.Value != 0)
                        {
                            ChangePosition(TimeLineBar.Value);
                        }

                        //Playing
                        MediaPlayer.Play();
                        MediaPlayerPlaying(sender, e);
                    }
                    else
                    {
                        //Playing
                        MediaPlayer.Play();
                        MediaPlayerPlaying(sender, e);
                    }
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "LinePlayerControl.PlayButton_Click.isRadio2");
                }
            }
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a player, for example after Stop or a stream pause.
            if (MediaPlayer != null)
            {
                try
                {
                    Pause();
                    isPlaying = false;
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "LinePlayerControl.PauseButton_Click");
                }
            }
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves one row forward; at the last row nothing happens.
            PlayListStep(1);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves one row back; at the first row nothing happens.
            PlayListStep(-1);
        }

        private void MediaControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void TimeLineBar_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // While the thumb is held the timer is stopped, so position updates do not overwrite
            // the drag.
            isSliderDrag = true;
            positionTimer.Stop();
        }

        private void TimeLineBar_LostMouseCapture(object sender, MouseEventArgs e)
        {
            isSliderDrag = false;
            // Updates resume, and the media seeks to where the thumb was released.
            positionTimer.Start();

            ChangePosition(TimeLineBar.Value);
        }

        private void TimeLineBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void VolumeSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

        }

        private void Slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {

        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Any volume change unmutes first, then applies the volume and stores it in the
            // settings.
            try
            {
                //アンミュートする
                Mute(false);
                SetMediaPlayerVolume();
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.VolumeSlider_ValueChanged");
            }
        }

        private void VolumeButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the volume popup, which closes when the pointer leaves its panel.
            VolumePopup.IsOpen = true;
        }

        private void VolumeChangePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            VolumePopup.IsOpen = false;
        }

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    // Toggles the muted state of the current element.
                    if (MediaPlayer.IsMuted == true)
                    {
                        //アンミュートする
                        Mute(false);
                    }
                    else
                    {
                        Mute(true);
                    }
                }
                catch (Exception exception)
                {
                    ErrorLogs.Write(exception, "UserControl.MuteButton_Click");
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Closing();
        }

        private void MediaInfoPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // PlayFile for a RadioLibraryItem defaults mediaType to "RADIO", so a recording
                // leads to the radio library page.
                if (mediaType == "RADIO")
                {
                    mainWindow.NavigatePage("library", "libraryradio");
                }
                else
                {
                    mainWindow.NavigatePage("library", "librarymusic");
                }
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "LinePlayerControl.MediaInfoPanel_MouseLeftButtonDown");
            }
        }
    }
}
