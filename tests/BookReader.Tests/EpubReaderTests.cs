/*
 * Builds a small EPUB 3 in a temp file and checks that EpubReader.Read returns its cover bytes,
 * chapter indexes, table-of-contents titles and flattened text in spine order.
 * OpenBookViewModelTests reuses WriteEpub.
 */
using BookReader.Epub;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BookReader.Tests
{
    public class EpubReaderTests
    {
        /// <summary>
        /// Arbitrary bytes; the test only checks that they come back unchanged as CoverImage.
        /// </summary>
        public static readonly byte[] Cover = { 137, 80, 78, 71, 1, 2, 3 };

        /// <summary>
        /// 写一个有封面和两章的 EPUB 3
        /// </summary>
        public static string WriteEpub()
        {
            // A Guid name gives every call its own file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".epub");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Writes UTF-8 text, or the raw bytes when data is given.
                void Add(string name, string text, byte[] data = null)
                {
                    using (var stream = zip.CreateEntry(name).Open())
                    {
                        stream.Write(data ?? Encoding.UTF8.GetBytes(text));
                    }
                }
                // mimetype is created as the first entry, as EPUB containers expect.
                Add("mimetype", "application/epub+zip");
                Add("META-INF/container.xml", "<?xml version='1.0'?><container version='1.0' xmlns='urn:oasis:names:tc:opendocument:xmlns:container'><rootfiles><rootfile full-path='OEBPS/content.opf' media-type='application/oebps-package+xml'/></rootfiles></container>");
                // The spine lists c1 then c2, which sets the reading order. nav.xhtml is only in
                // the manifest, so it yields no chapter, and the cover-image property marks
                // cover.png as the cover.
                Add("OEBPS/content.opf", "<?xml version='1.0'?><package xmlns='http://www.idpf.org/2007/opf' version='3.0' unique-identifier='id'><metadata xmlns:dc='http://purl.org/dc/elements/1.1/'><dc:identifier id='id'>x</dc:identifier><dc:title>书</dc:title><dc:language>zh</dc:language></metadata><manifest>"
                    + "<item id='nav' href='nav.xhtml' media-type='application/xhtml+xml' properties='nav'/><item id='cover' href='cover.png' media-type='image/png' properties='cover-image'/>"
                    + "<item id='c1' href='c1.xhtml' media-type='application/xhtml+xml'/><item id='c2' href='c2.xhtml' media-type='application/xhtml+xml'/></manifest><spine><itemref idref='c1'/><itemref idref='c2'/></spine></package>");
                Add("OEBPS/nav.xhtml", "<html xmlns='http://www.w3.org/1999/xhtml' xmlns:epub='http://www.idpf.org/2007/ops'><head><title>目录</title></head><body><nav epub:type='toc'><ol><li><a href='c1.xhtml'>第一章 春</a></li><li><a href='c2.xhtml'>第二章 秋</a></li></ol></nav></body></html>");
                // Exercises GetLines: the head title is dropped, the newline and spaces inside the
                // first paragraph collapse to one space, &amp; is decoded, and <br/> splits 鸟 from
                // 叫; the h1 text becomes the first line.
                Add("OEBPS/c1.xhtml", "<html xmlns='http://www.w3.org/1999/xhtml'><head><title>c1</title></head><body><h1>第一章 春</h1><p>春天\n  来了&amp;花开</p><p>鸟<br/>叫</p></body></html>");
                // The nested </p></div> give two newlines; the empty line is dropped, leaving just
                // 秋天.
                Add("OEBPS/c2.xhtml", "<html xmlns='http://www.w3.org/1999/xhtml'><head><title>c2</title></head><body><div><p>秋天</p></div></body></html>");
                Add("OEBPS/cover.png", null, Cover);
            }
            return path;
        }

        [Fact]
        public async Task ReadReturnsCoverAndChaptersInReadingOrder()
        {
            var book = await EpubReader.Read(WriteEpub(), Encoding.Default);

            Assert.Equal(Cover, book.CoverImage);
            Assert.Equal(new[] { 0, 1 }, book.Chapters.Select(x => x.Index));
            // Titles come from nav.xhtml, not from the c1 and c2 head titles.
            Assert.Equal(new[] { "第一章 春", "第二章 秋" }, book.Chapters.Select(x => x.Title));
            Assert.Equal("第一章 春\n春天 来了&花开\n鸟\n叫", book.Chapters[0].Content);
            Assert.Equal("秋天", book.Chapters[1].Content);
        }
    }
}
