/*
 * Button with an extra Image dependency property, so a template can bind a picture next to the
 * text; the wrapper only forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BookReader.Controls
{
    /// <summary>
    /// 文字旁边带图片的按钮（模板在 App.xaml）
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
