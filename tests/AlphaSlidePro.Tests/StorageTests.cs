/*
 * Tests for two file-backed stores: WXStorageCls, which reads and writes a versioned word list
 * whose entries carry hints, sound links and categories, and EzStorageCls, which keeps key=value
 * settings. Each test builds a store from a path and then checks either the file's lines or a
 * second instance built from the same path, so every result has gone through disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Guzzles;
using PraiseLibrary;
using Xunit;

namespace AlphaSlidePro.Tests
{
    public class StorageTests
    {
        [Fact]
        public void WXStorageCls_ParsesVersionWordsHintsSoundsAndCategories()
        {
            var storage = new WXStorageCls("english_8.txt");
            var words = storage.getCatList()["default"];

            Assert.Equal(1, storage.getFileContentVersion());
            Assert.Equal(new[] { "ELEPHANT", "KEYBOARD", "SUNLIGHT" }, words.ConvertAll(w => w.word));
            Assert.Equal("The largest animal that lives on land", words[0].hintOrQuestion);
            Assert.Equal("elephant.mp3", words[0].soundLink);
            // A file that cannot be found still yields an empty "default" category rather than a
            // missing key.
            Assert.Empty(new WXStorageCls("missing.txt").getCatList()["default"]);
        }

        [Fact]
        public void WXStorageCls_SavesAListInTheWordFileFormat()
        {
            string file = Path.GetTempFileName();
            new WXStorageCls(file).saveList(new List<GameItem>
            {
                new GameItem { word = "ELEPHANT", hintOrQuestion = "Big", soundLink = "elephant.mp3" },
                new GameItem { word = "KEYBOARD", Category = "things" }
            });

            // Lines starting with # are skipped before comparing. An item with no category is
            // saved as category=default, and an empty hint still writes "KEYBOARD=".
            Assert.Equal(new[] { "version=1", "{", "ELEPHANT=Big", "soundlink=elephant.mp3", "category=default", "}",
                "{", "KEYBOARD=", "category=things", "}" },
                File.ReadAllLines(file).Where(line => !line.StartsWith("#")));
        }

        [Fact]
        public void EzStorageCls_WritesReadsOverwritesAndRemovesKeys()
        {
            string file = Path.GetTempFileName();
            // The line without '=' is dropped on load, and "url=a=b" shows that only the first '='
            // splits key from value.
            File.WriteAllLines(file, new[] { "no separator here", "url=a=b" });
            var storage = new EzStorageCls(file);
            storage.setValue("3x3-points", "2");
            storage.setValue("3x3-points", "4");
            storage.setValue("MusicSetting", "False");
            storage.removeKey("MusicSetting");

            // A fresh instance proves the writes reached disk. The overwritten key keeps its
            // original position, and the removed key is gone.
            var reread = new EzStorageCls(file);
            Assert.Equal("a=b", reread.getValue("url"));
            Assert.Equal("4", reread.getValue("3x3-points"));
            Assert.Null(reread.getValue("MusicSetting"));
            Assert.Equal(new[] { "url=a=b", "3x3-points=4" }, File.ReadAllLines(file));
        }

        [Fact]
        public void EzStorageCls_DefersASaveWhenAsked_AndKeepsAFileItCouldNotRead()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "3x3-points=4" });
            var storage = new EzStorageCls(file);
            // Passing false changes memory only, so the file keeps just its original entry.
            storage.setValue("3x3-gameIndex", "1", false);
            Assert.Equal(new[] { "3x3-points=4" }, File.ReadAllLines(file));

            // The exclusive lock makes the constructor's read fail, and the later save must leave
            // the existing file untouched.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                storage = new EzStorageCls(file);
            storage.setValue("MusicSetting", "False");
            Assert.Equal(new[] { "3x3-points=4" }, File.ReadAllLines(file));
        }
    }
}
