/*
 * Turns an EPUB file into a cover and a list of plain-text chapters. Read lets VersOne.Epub parse
 * the book, flattens its table of contents, then walks the reading order. Each XHTML file is
 * converted with GetLines and titled from the matching table-of-contents entry, or else from its
 * first line.
 */
using BookReader.Model;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BookReader.Epub
{
    /// <summary>
    /// EPUB 书籍：封面和按阅读顺序的章节
    /// </summary>
    public class EpubBook
    {
        /// <summary>
        /// 封面图片，没有时为 null
        /// </summary>
        public byte[] CoverImage { get; set; }

        public List<Chapter> Chapters { get; set; }
    }

    public static class EpubReader
    {
        /// <summary>
        /// 读取 EPUB，解析交给 VersOne.Epub（它按文件自身的声明解码，encoding 不再使用）
        /// </summary>
        public static async Task<EpubBook> Read(string path, Encoding encoding)
        {
            var book = await VersOne.Epub.EpubReader.ReadBookAsync(path);
            var navigation = new List<VersOne.Epub.EpubNavigationItem>(book.Navigation ?? new List<VersOne.Epub.EpubNavigationItem>());
            // Appending nested items while the loop bound grows visits every level of the tree,
            // breadth-first.
            for (var i = 0; i < navigation.Count; i++)
            {
                navigation.AddRange(navigation[i].NestedItems);
            }
            var chapters = new List<Chapter>();
            foreach (var file in book.ReadingOrder)
            {
                var lines = GetLines(file.Content);
                // Files with no text are skipped, so Index counts only kept chapters and stays
                // equal to the list position.
                if (lines.Count > 0)
                {
                    chapters.Add(new Chapter
                    {
                        Index = chapters.Count,
                        Title = navigation.FirstOrDefault(x => x.HtmlContentFile == file)?.Title ?? lines[0],
                        Content = string.Join("\n", lines)
                    });
                }
            }
            return new EpubBook { CoverImage = book.CoverImage, Chapters = chapters };
        }

        /// <summary>
        /// XHTML 转为纯文本，每段一行
        /// </summary>
        static List<string> GetLines(string html)
        {
            var text = Regex.Replace(html, @"<head\b.*?</head>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // Source line breaks collapse to spaces first, so only the block tags turned into
            // newlines below split paragraphs: "<p>春天\n  来了</p>" becomes the single line "春天 来了".
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\b[^>]*>|</(p|div|h[1-6]|li)>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return text.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }
    }
}
