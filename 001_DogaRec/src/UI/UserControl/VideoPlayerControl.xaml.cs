/*
 * Plays the rows of a DataView one after another in the Media element, reading each row's title,
 * duration and filepath columns. PlayList takes the list, pauses the main window's LinePlayer,
 * shows the control and starts a row. PlayIndex is the only way to change track and is used by the
 * end-of-media handler and the back and forward buttons. A 500 ms timer copies the media position
 * into the slider, and isPositionUpdate tells those moves apart from the user's drags, which seek.
 * Closing stops playback, leaves full screen and collapses the control.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using DogaRec.Common;

namespace DogaRec.UI.UserControl
{
    /// <summary>
    /// 動画プレイヤー: ライブラリの一覧 (DataView) の動画を、選んだ位置から順に再生する。
    /// ウィンドウ全体を覆って表示し、VideoPlayerTopMenu がそのタイトルバーになる。
    /// </summary>
    public partial class VideoPlayerControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read when the control is created. The `as` cast gives null if the application's main
        /// window is not a MainWindow.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        private DataView playList;
        private int playIndex;
        /// <summary>
        /// True only while SetTimeLine writes the slider, so TimeLineBar_ValueChanged skips seeking
        /// for those writes.
        /// </summary>
        private bool isPositionUpdate;
        /// <summary>
        /// Runs only while playing. Play starts it, and Pause, Stop, the end of the list and a
        /// media failure stop it.
        /// </summary>
        private DispatcherTimer positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        public VideoPlayerControl()
        {
            InitializeComponent();
            positionTimer.Tick += (s, e) => SetTimeLine(Media.Position.TotalSeconds);
        }

        /// <summary>
        /// 一覧の index 番目の動画から再生する
        /// </summary>
        public void PlayList(DataView list, int index)
        {
            playList = list;
            mainWindow.LinePlayer.Pause();
            Visibility = Visibility.Visible;
            PlayIndex(index);
        }

        /// <summary>
        /// Plays the list's file at index; false when the index is outside the list.
        /// </summary>
        private bool PlayIndex(int index)
        {
            // Returns without touching playIndex. For example, with 3 rows and playIndex 2,
            // Forward asks for 3 and nothing changes, so the buttons do nothing at either end.
            if (playList == null || index < 0 || index >= playList.Count)
            {
                return false;
            }
            playIndex = index;
            // A missing column or a bad path is logged here, and the method still returns true, so
            // the caller treats the row as played.
            try
            {
                TitleTextBlock.Text = playList[index]["title"].ToString();
                // Shows the column's text until Media_MediaOpened replaces it with the real
                // length.
                DurationTextBlock.Text = playList[index]["duration"].ToString();
                SetTimeLine(0);
                // The filepath must be an absolute path or URI. Otherwise the Uri constructor
                // throws, and the exception is only logged.
                Media.Source = new Uri(playList[index]["filepath"].ToString());
                Play();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.VideoPlayerControl.PlayIndex");
            }
            return true;
        }

        private void Play()
        {
            Media.Play();
            positionTimer.Start();
            SwitchPlayButton(true);
        }

        private void Pause()
        {
            Media.Pause();
            positionTimer.Stop();
            SwitchPlayButton(false);
        }

        private void Stop()
        {
            Media.Stop();
            Media.Source = null;
            positionTimer.Stop();
            SwitchPlayButton(false);
        }

        private void SwitchPlayButton(bool isPlaying)
        {
            PlayButton.Visibility = isPlaying ? Visibility.Collapsed : Visibility.Visible;
            PauseButton.Visibility = isPlaying ? Visibility.Visible : Visibility.Collapsed;
        }

        // The slider is moved by the timer without seeking; moved by the user, it seeks.
        private void SetTimeLine(double seconds)
        {
            // The flag brackets the write because ValueChanged is raised inside the Value setter.
            isPositionUpdate = true;
            TimeLineBar.Value = seconds;
            isPositionUpdate = false;
        }

        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Media without a known length keeps the slider's previous Maximum.
            if (Media.NaturalDuration.HasTimeSpan)
            {
                TimeLineBar.Maximum = Media.NaturalDuration.TimeSpan.TotalSeconds;
                DurationTextBlock.Text = Media.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss");
            }
        }

        /// <summary>
        /// 次の動画へ。一覧の最後なら止める
        /// </summary>
        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            // After the last row, PlayIndex returns false and playback stops but keeps the source,
            // so Play starts that video again from the beginning.
            if (!PlayIndex(playIndex + 1))
            {
                Media.Stop();
                positionTimer.Stop();
                SwitchPlayButton(false);
            }
        }

        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The player stays open after a failure, with the Play button showing.
            ErrorLogs.Write(e.ErrorException, "DogaRec.UI.UserControl.VideoPlayerControl.Media_MediaFailed");
            positionTimer.Stop();
            SwitchPlayButton(false);
            ErrorMessage.Show("エラーが発生しました。再生が行えません。");
        }

        private void TimeLineBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isPositionUpdate)
            {
                Media.Position = TimeSpan.FromSeconds(TimeLineBar.Value);
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // At row 0 the index becomes -1, which PlayIndex refuses.
            PlayIndex(playIndex - 1);
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            PlayIndex(playIndex + 1);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Stop();
            mainWindow.fullScreen.OffFullScreen();
            Visibility = Visibility.Collapsed;
        }
    }
}
