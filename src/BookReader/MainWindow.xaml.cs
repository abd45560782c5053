/*
 * On load it runs LoadedCommand; double-clicking with a book selected opens a reading window,
 * loads the book into it and shows its first chapter.
 */
using System.Windows;
using System.Windows.Input;

namespace BookReader
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑（书架）
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            VM.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// 双击书籍 打开阅读窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LstBook_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (VM.SelectBookInfo != null)
            {
                var window = new OpenBookWindow();
                // The reader control is handed over before SwitchChapterBook, which writes into
                // Reader.Document.
                window.VM.Reader = window.reader;
                await window.VM.LoadBook(VM.SelectBookInfo);
                // An EPUB with no text yields no chapters, and then no chapter is switched to.
                if (window.VM.ChapterCollection.Count > 0)
                {
                    window.VM.SwitchChapterBook(window.VM.ChapterCollection[0]);
                }
                window.Show();
            }
        }
    }
}
