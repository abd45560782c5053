/*
 * Shows a test window. A button click fills its reader with a newly built document of 3000
 * numbered paragraphs, each repeating the same fixed sentence.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BookReader
{
    /// <summary>
    /// Window1.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FlowDocument flow = new FlowDocument();
            string str = "如果购买者有侵权行为，我们可能对该用户实施包括但不限于关闭该帐号等维权措施，并可能追究法律责任";
            // Each paragraph is prefixed with its loop index and "----", so the first reads
            // "0----" followed by the sentence.
            for (int i = 0; i < 3000; i++)
            {
                Paragraph paragraph = new Paragraph(new Run(string.Format("{0}----{1}", i, str)));
                flow.Blocks.Add(paragraph);
            }

            // The whole document is built before it is assigned to the reader, which receives it
            // in a single assignment.
            reader.Document = flow;

        }
    }
}
