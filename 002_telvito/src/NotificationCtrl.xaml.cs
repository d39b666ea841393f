/*
 * Shows a pop-up notification. ShowMessage sets the title, text, icon, background colour and
 * optional button, measures the text to get a target size, and animates Width and Height to that
 * size over 300 ms. Closing animates back to 0×0, and each storyboard's completion sets IsOpen
 * from the final size. A click on the control runs the optional mouse-down action and closes it.
 * SetupClose, called once the control is open, starts a 4-second timer that closes it, but only
 * when no mouse-down action was given. The timer and the two actions are the state these paths
 * share.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Threading;

namespace telvito
{
    /// <summary>
    /// NotificationCtrl.xaml の相互作用ロジック
    /// </summary>
    public partial class NotificationCtrl : UserControl
    {
        DispatcherTimer timer = null;
        Action buttonAction = null;
        Action mouseDownAction = null;
        public NotificationCtrl()
        {
            InitializeComponent();

            this.Loaded += NotificationCtrl_Loaded;
        }

        private void NotificationCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // The control is its own data context. IsOpen stays false until an opening animation
            // completes with a nonzero size.
            this.DataContext = this;
            IsOpen = false;
        }

        public string Title { get;private set; }
        public string Note { get; private set; }
        public ImageSource Image { get; private set; }
        public MessageBoxImage ImageType { get; private set; }

        public string ButtonText { get; private set; }

        internal void ShowMessage(string txt,string title,Action clk,string buttonName,Action buttonexec,MessageBoxImage img)
        {
            textblock2.Text = Note = txt;
            textblock1.Text = Title = title;
            mouseDownAction = clk;
            btnAction.Content = ButtonText = buttonName;
            buttonAction = buttonexec;
            ImageType = img;

            //それぞれのアイコンの取得
            System.Drawing.Icon icon = null;
            // With MessageBoxImage.None no case below matches, so icon stays null, the image is
            // collapsed, and this pinkish default background remains.
            System.Windows.Media.Brush bk = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x90, 0xFF, 0xCE, 0xCE));
            switch (ImageType)
            {
                case MessageBoxImage.Error:
                    icon = System.Drawing.SystemIcons.Error;
                    bk = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x90, 0xFF, 0xCE, 0xCE));
                    break;
                case MessageBoxImage.Information:
                    icon = System.Drawing.SystemIcons.Information;
                    bk = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x60, 0x00, 0x80, 0xFF));
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    bk = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x90, 0x00, 0x80, 0xFF));
                    break;
                case MessageBoxImage.Warning:
                    icon = System.Drawing.SystemIcons.Warning;
                    bk = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x90, 0xFF, 0xFF, 0x80));
                    break;
            }

            Background = bk;
            //各サイズを設定
            image1.Source = this.Image = ConvertIcon2ImageSource(icon);
            // Width starts from the title rendered on one line plus its margins. Height starts at
            // 42 and grows by the button's height and margins only when a button action exists.
            double w = TxtValueSize(this.Title, this.textblock1).Width+textblock1.Margin.Left+textblock1.Margin.Right;
            double h = 42;

            if (this.Image == null)
            {
                image1.Visibility = Visibility.Collapsed;
            }
            else
            {
                w += image1.Margin.Left + image1.Margin.Right + image1.Width;
            }

            if (buttonAction == null)
            {
                btnAction.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnAction.Visibility = Visibility.Visible;
                h += btnAction.Margin.Top + btnAction.Margin.Bottom;
                h += btnAction.Height;
            }

            Size s = TxtValueSize(this.Note, this.textblock2);
            // The width left for the note is the computed panel width minus the note's own
            // margins.
            double width = w - textblock2.Margin.Left - textblock2.Margin.Right;
            double height = s.Width;

            // Estimates the note's line count as its one-line width divided by the available
            // width, plus 2 spare lines, then multiplies by the line height. For example, a note
            // 600 wide in 240 of space, with a line height of 16, adds (2.5 + 2) × 16 = 72.
            h += (height / width+2) * s.Height;

            // The result is never smaller than 200×100, even for an empty title and note.
            w = Math.Max(200, w);
            h = Math.Max(100, h);

            //タイマーキャンセル
            if(timer!=null)
                timer.Stop();
            //アニメーション開始
            OpenCloseAnimation(w, h);
        }

        /// <summary>
        /// A new storyboard runs on every call and animates from the current size. Passing 0, 0
        /// closes the control, and s_Completed then clears IsOpen.
        /// </summary>
        private void OpenCloseAnimation(double w,double h)
        {
            Storyboard storyboard = new Storyboard();
            storyboard.Completed += s_Completed;

            System.Windows.Duration d = new System.Windows.Duration(TimeSpan.FromMilliseconds(300));

            DoubleAnimation doubleAnimation;
            doubleAnimation = new DoubleAnimation(h, d);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Height"));
            storyboard.Children.Add(doubleAnimation);

            doubleAnimation = new DoubleAnimation(w, d);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Width"));
            storyboard.Children.Add(doubleAnimation);

            this.BeginStoryboard(storyboard);
        }

        /// <summary>
        /// IsOpen ends true only if both dimensions are nonzero after the animation.
        /// </summary>
        private void s_Completed(object sender, EventArgs e)
        {
            IsOpen = true;
            if (this.Height == 0) IsOpen = false;
            if (this.Width == 0) IsOpen = false;
        }


        public bool IsOpen { get; private set; }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AnimationClose();
        }

        /// <summary>
        /// The mouse-down action runs before the shrink animation starts.
        /// </summary>
        private void AnimationClose()
        {
            if (mouseDownAction != null)
            {
                mouseDownAction();
            }

            OpenCloseAnimation(0, 0);
        }

        private System.Windows.Media.ImageSource ConvertIcon2ImageSource(System.Drawing.Icon i)
        {
            // A null icon gives a null source, which ShowMessage uses to collapse the image.
            if (i == null) return null;
            return Imaging.CreateBitmapSourceFromHIcon(i.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }
        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // The button is collapsed when no action was given, so a click here expects one.
            if (buttonAction == null) throw new Exception();
            buttonAction();
        }

        /// <summary>
        /// Measures the text laid out on a single line, with no wrapping, using the TextBlock's
        /// font family, size, flow direction and brush.
        /// </summary>
        private Size TxtValueSize(string txt, TextBlock tb)
        {
            FormattedText ft = new FormattedText(
                txt,
                System.Globalization.CultureInfo.CurrentCulture,
                tb.FlowDirection,
                new Typeface(tb.FontFamily.Source),
                tb.FontSize, tb.Foreground);
            return new Size(ft.Width, ft.Height);
        }

        /// <summary>
        /// Does nothing when a mouse-down action exists, so such notifications stay until clicked.
        /// It also does nothing before the opening animation has completed, because IsOpen is still
        /// false.
        /// </summary>
        internal void SetupClose()
        {
            if (mouseDownAction != null) return;
            if (!IsOpen) return;

            timer = new DispatcherTimer();
            //インターバル
            timer.Interval = TimeSpan.FromSeconds(4);
            timer.Tick += new EventHandler(timer_Tick);
            timer.IsEnabled = true;

            timer.Start();

        }

        /// <summary>
        /// The first tick closes the control, then stops and clears the timer, so it fires only
        /// once.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (timer == null) return;
            AnimationClose();
            timer.Stop();
            timer = null;
        }
    }
}
