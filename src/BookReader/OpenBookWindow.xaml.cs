/*
 * Runs a book-reading window. The constructor sizes the window to the desktop work area and starts
 * a one-second clock. The other handlers react to the window buttons, colour swatches, the chapter
 * list, a page-number box, bookmarks, the note context menu, and scroll or slider movement. Typed
 * page numbers and VM.CurrentChapterPage count chapters from 1, while VM.ChapterCollection is
 * indexed from 0, so each jump subtracts one before indexing. The window itself keeps two flags:
 * isFullScreen for the maximise toggle and isMouseDown for slider dragging. VM.offset carries the
 * last vertical scroll offset from one ScrollChanged call to the next.
 */
using BookReader.Controls;
using BookReader.ViewModel;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace BookReader
{
    /// <summary>
    /// OpenBookWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenBookWindow : Window
    {
        /// <summary>
        /// Drives the clock text through ShowCurTimer once per second. The Closed handler stops it
        /// so ticks no longer touch the window's text block after close.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer ShowTimer;
        public OpenBookWindow()
        {
            InitializeComponent();
            ShowTimer = new System.Windows.Threading.DispatcherTimer();
            ShowTimer.Tick += new EventHandler(ShowCurTimer);
            ShowTimer.Interval = new TimeSpan(0, 0, 0, 1);// 时间间隔为一秒  
            ShowTimer.Start();
            Closed += delegate { ShowTimer.Stop(); };//关闭窗口时停止计时器
            this.Left = 0;
            this.Top = 0;
            this.Width = SystemParameters.WorkArea.Width;
            this.Height = SystemParameters.WorkArea.Height;
            // The window opens already filling the work area. Setting the flag to true makes the
            // first BtnMax click shrink it to the centred 1600x900 size rather than enlarging it
            // again.
            this.isFullScreen = true;
        }
        /// <summary>
        /// True only between the readProcess DragStarted and DragCompleted events.
        /// SliderPage_ValueChanged reads it to tell drags apart from other value changes.
        /// </summary>
        private bool isMouseDown = false;
        /// <summary>
        /// Tracks which of the two sizes BtnMax_Click last applied. It is not changed when the
        /// window is minimised or by the immersive toggle.
        /// </summary>
        private bool isFullScreen = false;
        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hWnd);

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is not down, so the check guards it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between a fixed 1600x900 window centred in the work area and one covering
            // the work area. For a 1920x1040 work area the centred position is Left 160, Top 70.
            if (isFullScreen)
            {
                this.Width = 1600;
                this.Height = 900;
                this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
                this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
            }
            else
            {
                this.Left = 0;
                this.Top = 0;
                this.Width = SystemParameters.WorkArea.Width;
                this.Height = SystemParameters.WorkArea.Height;
            }
            isFullScreen = !isFullScreen;
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        public void ShowCurTimer(object sender, EventArgs e)
        {
            // "HH" is a 24-hour hour and "tt" adds the culture's AM/PM designator, so 2:05 in the
            // afternoon shows as "14:05 PM".
            tbTimeText.Text = DateTime.Now.ToString("HH:mm tt");
        }
        /// <summary>
        /// 向上 收起
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnShrink_Click(object sender, RoutedEventArgs e)
        {
            TranslateTransform translate = new TranslateTransform();//转换器 
            DoubleAnimation animation = new DoubleAnimation();
            Duration duration = new Duration(TimeSpan.FromSeconds(0.3));
            // A fresh transform is attached on every click, so each animation starts from the Y
            // value set just below and not from an earlier animation's state.
            gridTop.RenderTransform = translate;//定了 将你要变的东西改成转换器
            translate.Y = 0;
            animation.To = -35;
            animation.Duration = duration;
            // The bar is hidden only after it has slid 35 units up out of view. The unfold button
            // appears at the same moment, so one of the two is always available.
            animation.Completed += delegate
            {
                gridTop.Visibility = Visibility.Hidden;
                btnUnfold.Visibility = Visibility.Visible;

            };
            translate.BeginAnimation(TranslateTransform.YProperty, animation);

            TranslateTransform translate1 = new TranslateTransform();
            DoubleAnimation animation1 = new DoubleAnimation();
            // The bottom bar mirrors the top one, sliding 35 units down over the same 0.3 seconds
            // before it is hidden.
            gridBottom.RenderTransform = translate1;
            translate1.Y = 0;
            animation1.To = 35;
            animation1.Duration = duration;
            animation1.Completed += delegate
            {

                gridBottom.Visibility = Visibility.Hidden;
            };
            translate1.BeginAnimation(TranslateTransform.YProperty, animation1);

        }
        /// <summary>
        /// 向下 展开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUnfold_Click(object sender, RoutedEventArgs e)
        {
            // The bars are made visible before they animate so the slide-in from ±35 back to 0 can
            // be seen. This reverses BtnShrink_Click.
            btnUnfold.Visibility = Visibility.Hidden;
            gridTop.Visibility = Visibility.Visible;
            TranslateTransform translate = new TranslateTransform();//转换器 
            DoubleAnimation animation = new DoubleAnimation();
            Duration duration = new Duration(TimeSpan.FromSeconds(0.3));
            gridTop.RenderTransform = translate;//定了 将你要变的东西改成转换器
            translate.Y = -35;
            animation.To = 0;
            animation.Duration = duration;
            translate.BeginAnimation(TranslateTransform.YProperty, animation);


            gridBottom.Visibility = Visibility.Visible;
            TranslateTransform translate1 = new TranslateTransform();
            DoubleAnimation animation1 = new DoubleAnimation();
            gridBottom.RenderTransform = translate1;
            translate1.Y = 35;
            animation1.To = 0;
            animation1.Duration = duration;
            translate1.BeginAnimation(TranslateTransform.YProperty, animation1);


        }
        /// <summary>
        /// 多页模式慢滚动时，章节跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FlowDocumentReader_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Chapter loading on scroll applies only in Scroll viewing mode. The offset is still
            // recorded below in every mode, so the direction comparison always uses the latest
            // position.
            if (reader.ViewingMode == FlowDocumentReaderViewingMode.Scroll)
            {
                if (e.VerticalOffset != 0)
                {
                    // The bottom is reached when offset plus viewport height equals the total
                    // extent. For example, offset 1500 plus viewport 500 equals extent 2000, and
                    // the next chapter is requested.
                    if (e.VerticalOffset + e.ViewportHeight == e.ExtentHeight)
                    {
                        VM.LoadNextChapterBook();
                    }
                    // Passes true when the view moved up since the last event. For example, a
                    // previous offset of 500 and a current one of 480 give -20, so true is passed.
                    VM.ScrollContentSwicthChapter(e.VerticalOffset - VM.offset < 0 ? true : false);
                }
                // An upward change that lands exactly at offset 0 requests the previous chapter.
                // An offset of 0 with no upward movement does not.
                if (e.VerticalChange < 0 && e.VerticalOffset == 0)
                {
                    VM.LoadPreviousChapterBook();
                }
            }
            VM.offset = e.VerticalOffset;
        }


        /// <summary>
        /// 禁用右键菜单打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Reader_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Setting Handled suppresses the menu, so it opens only while some text is selected.
            e.Handled = reader.Selection.Text.Length > 0 ? false : true;
        }

        /// <summary>
        /// 禁用列表上下建选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LstChapter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing the arrow keys keeps the list selection from moving. Selecting an item is
            // what TbChapter_MouseLeftButtonUp uses to jump to a chapter.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// 修改阅读配色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RectOne_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ModifyAppSource("#484860", "#303047", "#F6F6F6");
        }
        private void RectTwo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ModifyAppSource("#F2F2FA", "#FFFFFF", "#333333");
        }

        private void RectThree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ModifyAppSource("#F0E5CD", "#FBF0D9", "#5B4A31");
        }
        /// <summary>
        /// Each colour string is parsed by BrushConverter, for example "#303047", and replaces the
        /// application-level resource under a fixed key. Elements that look these keys up
        /// dynamically repaint with the new scheme.
        /// </summary>
        public void ModifyAppSource(string chapterBackground, string contentBackground, string contentForeground)
        {
            BrushConverter brushConvert = new BrushConverter();
            Application.Current.Resources["BookChapterBackground"] = (Brush)brushConvert.ConvertFromString(chapterBackground);
            Application.Current.Resources["BookContentBackground"] = (Brush)brushConvert.ConvertFromString(contentBackground);
            Application.Current.Resources["BookContentForeBackground"] = (Brush)brushConvert.ConvertFromString(contentForeground);

        }
        /// <summary>
        /// 打开书签列表窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenMark_Click(object sender, RoutedEventArgs e)
        {
            mark.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 页面跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtPage_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Focus moves back to the reader on Enter whether or not the number is accepted.
                reader.Focus();
                int pageNumber;
                // The page number must parse and fall in 1..Count. With 10 chapters, "3" selects
                // index 2, while "0" or "11" are ignored.
                if (int.TryParse(txtPage.Text.Trim(), out pageNumber) && pageNumber > 0 && pageNumber <= VM.ChapterCollection.Count) {
                    VM.SwitchChapterBook(VM.ChapterCollection[pageNumber - 1]);
                }
            }
        }
        /// <summary>
        /// 禁用空格键和ctrl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtPage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space, and the key states checked for Ctrl with V, are swallowed before the box sees
            // them. All other keys pass through with Handled reset to false.
            if (e.Key == Key.Space || (e.KeyStates == Keyboard.GetKeyStates(Key.LeftCtrl) || e.KeyStates == Keyboard.GetKeyStates(Key.RightCtrl)) && e.KeyStates==Keyboard.GetKeyStates(Key.V))
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
        /// <summary>
        /// 禁止非数字输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtPage_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]+$");
            // Each input chunk must be made only of digits, so letters, signs and spaces typed as
            // text are rejected.
            e.Handled = !regex.IsMatch(e.Text);
        }
        /// <summary>
        /// 页数检测
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (VM.ChapterCollection.Count > 0)
            {
                // An empty box is left alone so the user can clear it and type a new number.
                if (string.IsNullOrEmpty(txtPage.Text))
                {
                    return;
                }
                int number = int.Parse(txtPage.Text);
                // Writing the parsed value back drops leading zeros, for example "007" becomes
                // "7".
                txtPage.Text = number.ToString();
                // A number above the chapter count loses its last digit and the caret moves to the
                // end. With 12 chapters, typing "125" leaves "12".
                if (number > VM.ChapterCollection.Count)
                {
                    txtPage.Text = txtPage.Text.Substring(0, txtPage.Text.Length - 1);
                    txtPage.SelectionStart = txtPage.Text.Length;
                }
            }
        }

        /// <summary>
        /// 关闭书签窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCloseMark_Click(object sender, RoutedEventArgs e)
        {
            mark.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 书签跳转至具体标记的书签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderJumpMark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked Border's DataContext is the bookmark item it displays. The as-casts
            // yield null for anything else, and nothing happens then.
            Model.BookMark bookmark = (sender as Border)?.DataContext as Model.BookMark;
            if (bookmark != null)
            {
                // Passes the mark's index and content with false as the third argument.
                VM.JumpBookMark(bookmark.MarkIndex, bookmark.MarkContent ,false);
            }

        }

        /// <summary>
        /// 删除当前此书签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteBookMark_Click(object sender, RoutedEventArgs e)
        {
            // The bookmark comes from the DataContext of the clicked button.
            VM.DeleteBookMark((sender as Button)?.DataContext as Model.BookMark);
        }
        /// <summary>
        /// 单击章节目录的目录 返回到对应的章节 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbChapter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Relies on the click having already selected the list item, so the current
            // SelectedItem is the chapter clicked.
            Model.Chapter chapter = lstChapter.SelectedItem as Model.Chapter;
            if (chapter != null)
            {
                // Chapter.Index counts from 0 and CurrentChapterPage from 1, so index 4 becomes
                // page 5. The page is set before switching chapters.
                VM.CurrentChapterPage = chapter.Index + 1;
                VM.SwitchChapterBook(chapter);
            }

        }
        /// <summary>
        /// 增加标注的字体背景
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rectangle_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = sender as Rectangle;
            // The clicked swatch's own Fill brush is passed on as the highlight colour, so adding
            // a colour only needs another Rectangle with this handler. The document's context menu
            // is then closed by hand.
            VM.AddTextMarkBack(rectangle.Fill);
            reader.Document.ContextMenu.IsOpen = false;
        }
        /// <summary>
        /// 删除标注的字体背景
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteStyle_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VM.ClearStyle();
            reader.Document.ContextMenu.IsOpen = false;
        }
        /// <summary>
        /// 编辑标注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNote_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VM.EditBookNote();
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Copy_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no selection, the clipboard receives the note content of
            // VM.CurrentSelectAnnotateNote instead, or null when that is null.
            Clipboard.SetDataObject(string.IsNullOrEmpty(reader.Selection.Text) ? VM.CurrentSelectAnnotateNote?.NoteContent : reader.Selection.Text);
            reader.Document.ContextMenu.IsOpen = false;
        }
        /// <summary>
        /// 进入沉浸式阅读
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnState_Click(object sender, RoutedEventArgs e)
        {
            // Immersive mode hides gridState and sizes the window to the whole primary screen, not
            // just the work area. Leaving it restores the work-area size; Left and Top are already
            // 0 from entering.
            if (gridState.Visibility == Visibility.Visible)
            {
                gridState.Visibility = Visibility.Hidden;
                this.Left = 0;
                this.Top = 0;
                this.Width = SystemParameters.PrimaryScreenWidth;
                this.Height = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                gridState.Visibility = Visibility.Visible;
                this.Width = SystemParameters.WorkArea.Width;
                this.Height = SystemParameters.WorkArea.Height;
            }
        }
        /// <summary>
        /// 滚动页面 章节跳转  暂未开启
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderPage_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only value changes made while the slider thumb is being dragged jump chapters.
            // Changes made in code while not dragging do nothing.
            if (isMouseDown)
            {
                if (VM.ChapterCollection.Count > 0) {
                    // The slider value is used as a 1-based chapter number, so a value of 3
                    // selects index 2.
                    VM.SwitchChapterBook(VM.ChapterCollection[(int)e.NewValue - 1]);
                }
            }
        }

        private void Left_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // CurrentChapterPage is 1-based, so the previous chapter is at index
            // CurrentChapterPage - 2. On page 3 this is index 1, the second chapter. Page 1 has no
            // previous chapter.
            if (VM.CurrentChapterPage > 1) {
                Model.Chapter chapter = VM.ChapterCollection[VM.CurrentChapterPage - 2];
                if (chapter !=null) {
                    VM.SwitchChapterBook(chapter);
                }
            }
        }

        private void Right_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The 1-based current page used directly as an index points to the next chapter. On
            // page 3 of 10 this is index 3, the fourth chapter. On the last page nothing happens.
            if (VM.CurrentChapterPage < VM.ChapterCollection.Count)
            {
                Model.Chapter chapter = VM.ChapterCollection[VM.CurrentChapterPage];
                if (chapter != null)
                {
                    VM.SwitchChapterBook(chapter);
                }
            }
        }

        private void readProcess_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isMouseDown = true;
        }

        private void readProcess_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            isMouseDown = false;
        }

        /// <summary>
        /// 收起目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chapter_UnChecked(object sender, RoutedEventArgs e)
        {
            // The origin at the left edge makes the list grow from the left. The scale goes from 0
            // to 1 over 0.2 seconds, and the column is widened to 240 only after the animation
            // completes.
            directoryList.RenderTransformOrigin = new Point(0, 0.5);
            ScaleTransform st = new ScaleTransform(1.0, 1.0);
            directoryList.RenderTransform = st;
            DoubleAnimation doubleAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.2)));
            doubleAnimation.Completed += delegate
            {
                directoryColumn.Width = new GridLength(240);
            };
            st.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation, HandoffBehavior.Compose);
        }
        /// <summary>
        /// 打开目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chapter_Checked(object sender, RoutedEventArgs e)
        {
            // The list scales from 1 to 0 toward its left edge. Only after the animation completes
            // is the column collapsed to width 0, so the shrink stays visible while it runs.
            directoryList.RenderTransformOrigin = new Point(0, 0.5);
            ScaleTransform st = new ScaleTransform(1.0, 1.0);
            directoryList.RenderTransform = st;
            DoubleAnimation doubleAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.2)));
            doubleAnimation.Completed += delegate
            {
                directoryColumn.Width = new GridLength(0);
            };
            st.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation, HandoffBehavior.Compose);
        }
        /// <summary>
        /// 返回主页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomeImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow != null)
            {
                // A command of 1 shows the main window in its normal restored state. Bringing it
                // to the foreground next makes it the active window.
                ShowWindowAsync(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle, 1);//将窗口还原为正常状态 
                SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);//设置已还原的窗口为前台窗口
            }
            else
            {
                // With no main window, a new MainWindow is created and shown.
                new MainWindow().Show();
            }
        }

        private void SliderLight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
