/*
 * Round-trip tests for the utility I/O layer. They cover configuration written to a file and read
 * back, a logger sending entries to a file sink and an in-memory sink, and tar.gz and zip packing
 * of a directory tree. The constructor creates a fresh folder under the temp path and Dispose
 * deletes it recursively, so each test writes only into its own folder. xUnit makes a new instance
 * per test, so each test gets a separate folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using MineTro.Utils.Configuration;
using MineTro.Utils.IO.Compression;
using MineTro.Utils.Logging;
using Xunit;
using SysFile = System.IO.File;

namespace MineTro.Tests.Utils
{
    public class IoTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so every instance gets its own folder
        /// name and repeated or parallel runs don't share files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "mtutils-" + Guid.NewGuid().ToString("N"));

        public IoTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// A minimal concrete subclass, so the tests can call the ConfigurationBase get and set
        /// members against a given provider.
        /// </summary>
        class Settings : ConfigurationBase
        {
            public Settings(ConfigurationProvider provider) : base(provider) { }
        }

        [Fact]
        public void ConfigurationSavedAndReadBack()
        {
            string file = Path.Combine(_dir, "app.config");
            // The first provider is disposed before the second opens the same file, so the
            // read-back sees only what Save wrote.
            using (var provider = new ConfigurationProvider(file))
            {
                var s = new Settings(provider);
                s.SetValue("Window/Width", 640);
                s.SetArrayValue("Recent", "a", "b");
                s.Save();
            }
            using (var provider = new ConfigurationProvider(file))
            {
                var s = new Settings(provider);
                // Reading with "window\\WIDTH" checks that keys match regardless of letter case
                // and of / versus \ as the separator.
                Assert.Equal(640, s.GetValue<int>("window\\WIDTH"));
                // A missing key returns the supplied default, here 7.
                Assert.Equal(7, s.GetValue<int>("Missing", 7));
                Assert.Equal(new[] { "a", "b" }, s.GetArrayValue<string>("Recent"));
                // Setting the array again replaces the earlier two elements rather than appending
                // to them.
                s.SetArrayValue("Recent", "c");
                Assert.Equal(new[] { "c" }, s.GetArrayValue<string>("Recent"));
            }
            SysFile.WriteAllText(file, "not xml"); // unreadable file: replaced by defaults
            // With nothing readable and no default given, GetValue yields default(int), which is
            // 0.
            using (var provider = new ConfigurationProvider(file))
                Assert.Equal(0, new Settings(provider).GetValue<int>("Window/Width"));
        }

        [Fact]
        public void LoggerToFileAndMemorySinks()
        {
            string file = Path.Combine(_dir, "app.log");
            var memory = new MemorySink();
            using (var fileSink = new FileSink(file))
            {
                var logger = new Logger(fileSink);
                logger.Sinks.Add(memory);
                // The extra argument is joined to the message in the file output, as the "hello
                // 42" line shows, while Messages[0] holds only "hello".
                logger.Log(LogSeverity.Info, "hello", 42);
                // Debug is below the level this logger keeps, so "hidden" reaches neither sink.
                logger.Log(LogSeverity.Debug, "hidden");
                // An entry logged inside the group still reaches both sinks, and an Error entry is
                // also collected in logger.Errors.
                using (logger.BeginGroup("grp"))
                    logger.Log(LogSeverity.Error, "bad");
                // Flush logs its own "flushing log entries" entry, which becomes the third memory
                // entry and the third line of the file.
                logger.Flush();
                Assert.Equal(new object[] { "bad" }, logger.Errors.Entries.Select(m => m.Messages[0]));
            }
            Assert.Equal(new object[] { "hello", "bad", "flushing log entries" }, memory.Entries.Select(m => m.Messages[0]));
            string[] lines = SysFile.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            Assert.Contains("hello 42", lines[0]);
            Assert.Contains("bad", lines[1]);
        }

        [Fact]
        public void LoggerWriteLineEndsLine()
        {
            string file = Path.Combine(_dir, "lines.log");
            using (var sink = new FileSink(file))
            {
                var logger = new Logger(sink);
                // Each WriteLine ends its entry with a line break and adds no prefix, so the file
                // holds exactly "one" and "two".
                logger.WriteLine("one");
                logger.WriteLine("two");
            }
            Assert.Equal(new[] { "one", "two" }, SysFile.ReadAllLines(file));
        }

        [Fact]
        public void TarGzAndZipRoundTrip()
        {
            string src = Path.Combine(_dir, "src"), dst = Path.Combine(_dir, "dst");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            SysFile.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            SysFile.WriteAllBytes(Path.Combine(src, "sub", "b.bin"), new byte[] { 0, 255 });

            // Packing a directory keeps the relative layout, so sub/b.bin comes back under
            // dst/sub, and the bytes 0 and 255 survive unchanged.
            var packed = new MemoryStream();
            TarGz.Compress(src, packed);
            TarGz.Decompress(new MemoryStream(packed.ToArray()), dst);
            Assert.Equal("alpha", SysFile.ReadAllText(Path.Combine(dst, "a.txt")));
            Assert.Equal(new byte[] { 0, 255 }, SysFile.ReadAllBytes(Path.Combine(dst, "sub", "b.bin")));

            packed = new MemoryStream();
            // Items are named explicitly here: one comes from memory, and one comes from a file
            // given a name that climbs out of the target folder.
            TarGz.Compress(new List<IPackageItem> {
                new PackageInMemoryItem("doc/main.xml", Encoding.UTF8.GetBytes("<map/>")),
                new PackageFileItem(Path.Combine(src, "a.txt"), "../escape.txt") }, packed);
            byte[] bytes = packed.ToArray();
            // GetStream reads the single named entry without unpacking the others.
            Assert.Equal("<map/>", new StreamReader(TarGz.GetStream(new MemoryStream(bytes), "doc/main.xml")).ReadToEnd());
            TarGz.Decompress(new MemoryStream(bytes), Path.Combine(dst, "two"));
            Assert.True(SysFile.Exists(Path.Combine(dst, "two", "doc", "main.xml")));
            // Unpacking into dst/two must not place the "../escape.txt" entry one level up, in
            // dst.
            Assert.False(SysFile.Exists(Path.Combine(dst, "escape.txt")));

            packed = new MemoryStream();
            Zip.Compress(src, packed);
            // The zip is read back with SharpZipLib and keyed by file name only, so a.txt is found
            // whatever folder prefix its entry name has. A count of 2 means exactly the two files
            // appear.
            using (var zip = new ZipInputStream(new MemoryStream(packed.ToArray())))
            {
                var found = new Dictionary<string, string>();
                for (ZipEntry e; (e = zip.GetNextEntry()) != null; )
                    found[Path.GetFileName(e.Name)] = new StreamReader(zip).ReadToEnd();
                Assert.Equal("alpha", found["a.txt"]);
                Assert.Equal(2, found.Count);
            }
        }
    }
}
