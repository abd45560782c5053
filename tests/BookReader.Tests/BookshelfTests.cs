/*
 * Checks the shelf view model against the SQLite file in the program directory. Each test wipes
 * the book table, seeds rows, runs LoadedCommand and asserts the listed keys after searching or
 * deleting.
 */
using BookReader.Model;
using BookReader.ViewModel;
using System;
using System.IO;
using System.Linq;
using Xunit;

// 测试共用程序目录下的同一个数据库文件
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BookReader.Tests
{
    public class BookshelfTests
    {
        [Fact]
        public void LoadListsStoredBooksAndSearchFiltersByName()
        {
            using (var context = new ORMContext())
            {
                // Clears every stored book so only the seeded rows are listed.
                context.ToDoBookInfoList.RemoveRange(context.ToDoBookInfoList);
                context.ToDoBookInfoList.Add(new BookInfo { BookMd5Code = "1", BookName = "Three Body", BookExtension = ".txt" });
                context.ToDoBookInfoList.Add(new BookInfo { BookMd5Code = "2", BookName = "三体 THREE", BookExtension = ".epub" });
                context.ToDoBookInfoList.Add(new BookInfo { BookMd5Code = "3", BookName = "围城", BookExtension = ".txt" });
                context.SaveChanges();
            }
            var vm = new MainViewModel();

            vm.LoadedCommand.Execute(null);
            // OrderBy makes the comparison independent of list order.
            Assert.Equal(new[] { "1", "2", "3" }, vm.AllBook.Select(x => x.BookMd5Code).OrderBy(x => x));

            // Expects a case-insensitive name match: "three" keeps "Three Body" and "三体 THREE" and
            // drops "围城".
            vm.SearchBookCommand.Execute("three");
            Assert.Equal(new[] { "1", "2" }, vm.AllBook.Select(x => x.BookMd5Code).OrderBy(x => x));

            // An empty term is expected to leave the previous result of two books rather than
            // reload all three.
            vm.SearchBookCommand.Execute("");
            Assert.Equal(2, vm.AllBook.Count);
        }

        [Fact]
        public void DeleteBookRemovesOnlyItsOwnFileWhenTwoBooksShareAName()
        {
            // The same folder that App.FileSavePath returns.
            var folder = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Books")).FullName;
            var first = Path.Combine(folder, "同名.txt");
            var second = Path.Combine(folder, "2.txt");
            File.WriteAllText(first, "一");
            File.WriteAllText(second, "二");
            using (var context = new ORMContext())
            {
                context.ToDoBookInfoList.RemoveRange(context.ToDoBookInfoList);
                // Both books share the name 同名 and only the first file is named after it, so the
                // asserts tell whether deletion follows the selected book's path.
                context.ToDoBookInfoList.Add(new BookInfo { BookMd5Code = "1", BookName = "同名", BookExtension = ".txt", BookPath = first });
                context.ToDoBookInfoList.Add(new BookInfo { BookMd5Code = "2", BookName = "同名", BookExtension = ".txt", BookPath = second });
                context.SaveChanges();
            }
            var vm = new MainViewModel();
            vm.LoadedCommand.Execute(null);

            vm.SelectBookInfo = vm.AllBook.Single(x => x.BookMd5Code == "2");
            vm.DeleteBookCommand.Execute(null);

            Assert.Equal("1", vm.AllBook.Single().BookMd5Code);
            Assert.True(File.Exists(first));
            Assert.False(File.Exists(second));
        }
    }
}
