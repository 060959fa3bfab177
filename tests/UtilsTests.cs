/*
 * Unit tests pin down how the WELRODOR utility helpers behave: compression and web-service
 * wrapping, folder zipping and unzipping, editing CSS class strings, serialization-based deep copy
 * and display-name formatting. Each test builds its inputs inline and asserts exact outputs, so
 * the expected strings also record the edge cases. Only the folder test touches disk, and it
 * removes its unique temp folder in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using WELRODOR.Utils;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        [Fact]
        public void CompressionRoundTripsAndWrapsForWebServices()
        {
            var text = "Hello, Hello, Hello, compression";
            Assert.Equal(text, System.Text.Encoding.Default.GetString(Compression.Decompress(Compression.Compress(text))));
            var xml = Compression.ZipAndWrapWsXml(text);
            Assert.Contains("ZippedContent", xml);
            Assert.Equal(text, Compression.UnZipWsXml(xml));
            // Input that is not wrapped XML is expected to come back unchanged.
            Assert.Equal("plain text", Compression.UnZipWsXml("plain text"));
            // An empty byte array is expected to decompress to null rather than to an empty array.
            Assert.Null(Compression.Decompress(new byte[0]));
        }

        [Fact]
        public void ZipFolderIsReadBack()
        {
            // A GUID-named folder keeps concurrent runs from colliding.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "inner.txt"), "inner");
            File.WriteAllText(Path.Combine(folder, "root.txt"), "root");
            try
            {
                var zip = new MemoryStream();
                Compression.ZipFolder(folder, zip);
                var bytes = zip.ToArray();

                // The entry order asserted below puts sub/inner.txt before root.txt, so UnZipFile,
                // which reads one entry, is expected to yield "inner".
                using (var reader = new StreamReader(Compression.UnZipFile(new MemoryStream(bytes))))
                {
                    Assert.Equal("inner", reader.ReadToEnd());
                }

                var contents = Compression.UnzipAllFiles(new MemoryStream(bytes)).Select(s => new StreamReader(s).ReadToEnd()).ToList();
                Assert.Equal(new[] { "inner", "root" }, contents);
                var names = new ZipFile(new MemoryStream(bytes)).Cast<ZipEntry>().Select(e => e.Name).ToList();
                // Entry names are relative to the zipped folder and use forward slashes.
                Assert.Equal(new[] { "sub/inner.txt", "root.txt" }, names);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CssClassesAreAddedRemovedAndReplaced()
        {
            // Empty and null entries are skipped, and new classes are appended after the existing
            // ones.
            Assert.Equal("a b c", CssTools.AddCssClasses(new[] { "b", "", null, "c" }, "a"));
            // Runs of spaces in the existing string collapse to a single space.
            Assert.Equal("a b", CssTools.AddCssClass("", "a  b"));
            Assert.Equal("a b", CssTools.AddCssClass("b", "a b"));
            Assert.Equal("a c", CssTools.RemoveCssClass("b", "a b c"));
            Assert.Equal("c", CssTools.RemoveCssClasses(new[] { "a", "", "b" }, "a b c"));
            Assert.Equal("a x c", CssTools.ReplaceCssClass("b", "x", "a b c"));
            // With the last argument true, the replacement is appended even though "b" is absent.
            Assert.Equal("a x", CssTools.ReplaceCssClass("b", "x", "a", true));
            // An empty replacement leaves "b" in place and only normalizes the spacing.
            Assert.Equal("a b", CssTools.ReplaceCssClass("b", "", "a  b"));
            // Matching is by whole class name, so "btn" is not found inside "btn-primary".
            Assert.Equal("btn-primary btn", CssTools.AddCssClass("btn", "btn-primary"));
            Assert.Equal("btn-primary", CssTools.RemoveCssClass("btn", "btn btn-primary"));
            Assert.Equal("x btn-primary", CssTools.ReplaceCssClass("btn", "x", "btn btn-primary"));
        }

        [Serializable]
        private class Sample
        {
            public int[] Numbers = { 1, 2 };
        }

        private class NotSerializable
        {
        }

        [Fact]
        public void DeepCopyClonesSerializableTypesOnly()
        {
            var source = new Sample();
            source.Numbers = new[] { 3, 4, 5 };
            var copy = DeepCopy.Clone(source);
            Assert.NotSame(source, copy);
            Assert.NotSame(source.Numbers, copy.Numbers);
            Assert.Equal(source.Numbers, copy.Numbers);
            // Cloning a type without [Serializable] is expected to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => DeepCopy.Clone(new NotSerializable()));
        }

        [Fact]
        public void FullUserNamePutsTheLastNameFirst()
        {
            // The domain before the backslash is dropped from the login, and the names are
            // trimmed.
            Assert.Equal("Lee, Ann (alee)", FullUserNameCreator.Create(" Ann ", "Lee", "DOM\\alee"));
            Assert.Equal("Lee (alee)", FullUserNameCreator.Create("", "Lee", "alee"));
            // A blank last name and an empty login leave only the first name, with no comma or
            // parentheses.
            Assert.Equal("Ann", FullUserNameCreator.Create("Ann", " ", ""));
        }
    }
}
