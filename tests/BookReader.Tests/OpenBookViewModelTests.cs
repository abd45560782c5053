/*
 * Runs LoadBook without a reader control, which chapter splitting and bookmark loading do not
 * need. It uses temp text files or the EPUB from EpubReaderTests and checks chapters and bookmark
 * deletion against the shared database.
 */
using BookReader.Model;
using BookReader.ViewModel;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BookReader.Tests
{
    public class OpenBookViewModelTests
    {
        static async Task<OpenBookViewModel> Open(string path, string extension, string md5 = "none")
        {
            var vm = new OpenBookViewModel();
            await vm.LoadBook(new BookInfo { BookMd5Code = md5, BookName = "书", BookPath = path, BookExtension = extension });
            return vm;
        }

        /// <summary>
        /// The upper-case ".TXT" extension still takes the plain-text path.
        /// </summary>
        static Task<OpenBookViewModel> OpenTxt(string text, string md5 = "none")
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return Open(path, ".TXT", md5);
        }

        [Fact]
        public async Task TxtIsCutIntoChaptersAtHeadingLines()
        {
            // 序言 before the first heading becomes a chapter titled with the book name 书. 第3章
            // inside a line is no heading, while the indented 第12章 line is one, and its trailing
            // \r is trimmed from the title.
            var vm = await OpenTxt("序言\r\n\r\n第一章 开始\r\n春天来了，读到第3章\r\n  第12章 结束\r\n花开\r\n");
            Assert.Equal(new[] { "书", "第一章 开始", "第12章 结束" }, vm.ChapterCollection.Select(x => x.Title));
            Assert.Equal(new[] { 0, 1, 2 }, vm.ChapterCollection.Select(x => x.Index));
            Assert.Equal("序言", vm.ChapterCollection[0].Content.Trim());
            Assert.Equal("春天来了，读到第3章", vm.ChapterCollection[1].Content.Trim());
            Assert.Equal("花开", vm.ChapterCollection[2].Content.Trim());

            // With no text before the first heading, there is no book-name chapter.
            vm = await OpenTxt("第一章 开始\n正文");
            Assert.Equal("第一章 开始", vm.ChapterCollection.Single().Title);

            // Without headings, the whole file is one chapter with its content unchanged.
            vm = await OpenTxt("没有标题\n第二行");
            Assert.Equal("书", vm.ChapterCollection.Single().Title);
            Assert.Equal("没有标题\n第二行", vm.ChapterCollection.Single().Content);
        }

        [Fact]
        public async Task EpubChaptersComeFromTheEpubReader()
        {
            var vm = await Open(EpubReaderTests.WriteEpub(), ".epub");

            Assert.Equal(new[] { "第一章 春", "第二章 秋" }, vm.ChapterCollection.Select(x => x.Title));
            Assert.Equal("秋天", vm.ChapterCollection[1].Content);
        }

        [Fact]
        public async Task DeleteBookMarkRemovesTheStoredAndTheListedOne()
        {
            // A fresh Guid keeps these bookmarks apart from other rows in the shared database.
            var md5 = Guid.NewGuid().ToString();
            using (var context = new ORMContext())
            {
                context.ToDoBookMarkList.Add(new BookMark { BookMd5Code = md5, MarkIndex = 0, MarkContent = "春天" });
                context.ToDoBookMarkList.Add(new BookMark { BookMd5Code = md5, MarkIndex = 1, MarkContent = "秋天" });
                context.SaveChanges();
            }
            var vm = await OpenTxt("正文", md5);
            Assert.Equal(2, vm.BookMarkCollection.Count);

            // The instance from the collection is passed, as DeleteBookMark removes it from the
            // list by reference.
            vm.DeleteBookMark(vm.BookMarkCollection.Single(x => x.MarkContent == "春天"));

            Assert.Equal("秋天", vm.BookMarkCollection.Single().MarkContent);
            using (var context = new ORMContext())
            {
                Assert.Equal("秋天", context.ToDoBookMarkList.Single(x => x.BookMd5Code == md5).MarkContent);
            }
        }
    }
}
