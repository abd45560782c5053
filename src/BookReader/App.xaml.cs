/*
 * Returns the full path of the Books folder under the program's base directory, creating it on
 * each read when it is missing.
 */
using System;
using System.IO;
using System.Windows;

namespace BookReader
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 添加的书籍复制到的文件夹（程序目录下的 Books），没有时创建
        /// </summary>
        public static string FileSavePath
        {
            get { return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Books")).FullName; }
        }
    }
}
