using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using log4net;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Provides methods for compressing data and handling zip archives.
    /// </summary>
    [ComVisible(true)]
    public class Compression
    {
        private static ILog log = LogManager.GetLogger(typeof(Compression));

        /// <summary>
        /// Compresses a string with the deflate algorithm.
        /// </summary>
        /// <param name="input">The string to compress.</param>
        /// <returns>The compressed bytes, or null if compression failed.</returns>
        public static byte[] Compress(string input)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    // The deflater is closed before ToArray so its final block is flushed into the
                    // memory stream; reading earlier would return a truncated stream. Level 9 is
                    // maximum compression and the buffer is 128 KB.
                    var deflaterStream = new DeflaterOutputStream(memoryStream, new Deflater(9), 131072);
                    // Encoding.Default is the machine's ANSI code page, so UnZipWsXml must decode
                    // with the same encoding, and characters outside that code page are lost.
                    var bytes = Encoding.Default.GetBytes(input);
                    deflaterStream.Write(bytes, 0, bytes.Length);
                    deflaterStream.Close();
                    return memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into null, so callers must check for null
                // before using the result.
                log.Error("CompressString failed!\r\n", ex);
                return null;
            }
        }

        /// <summary>
        /// Decompresses deflated bytes.
        /// </summary>
        /// <param name="input">The compressed bytes.</param>
        /// <returns>The decompressed bytes, or null if the input is empty or decompression failed.</returns>
        public static byte[] Decompress(byte[] input)
        {
            try
            {
                // A null input throws here and is caught below, so both null and empty input give
                // null.
                if (input.Length < 1)
                {
                    return null;
                }

                using (var outputStream = new MemoryStream())
                {
                    var inflaterStream = new InflaterInputStream(new MemoryStream(input));
                    var buffer = new byte[4096];
                    while (true)
                    {
                        int bytesRead = inflaterStream.Read(buffer, 0, buffer.Length);
                        // Read returns zero only at the end of the inflated data, so this loop
                        // copies everything in 4096-byte chunks.
                        if (bytesRead <= 0)
                        {
                            break;
                        }

                        outputStream.Write(buffer, 0, bytesRead);
                    }

                    inflaterStream.Close();
                    return outputStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                log.Error("DecompressField failed!\r\n", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns a stream for the first file in a zip archive.
        /// </summary>
        /// <param name="inputStream">The zip archive.</param>
        /// <returns>The stream of the first file, or null if there is none.</returns>
        public static Stream UnZipFile(Stream inputStream)
        {
            try
            {
                // Only the first non-directory entry is returned; any further files are ignored.
                var zipFile = new ZipFile(inputStream);
                var enumerator = zipFile.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var entry = enumerator.Current as ZipEntry;
                    if (entry != null && !entry.IsDirectory)
                    {
                        // The returned stream reads from the zip file, so the input stream must
                        // stay open until the caller has finished reading.
                        return zipFile.GetInputStream(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("UnZipFile failed!\r\n", ex);
            }

            // Also reached when the archive holds only directories or has no entries.
            return null;
        }

        /// <summary>
        /// Returns a stream for each entry in a zip archive.
        /// </summary>
        /// <param name="inputStream">The zip archive.</param>
        /// <returns>The streams of all entries.</returns>
        public static IEnumerable<Stream> UnzipAllFiles(Stream inputStream)
        {
            var zipFile = new ZipFile(inputStream);
            // Directory entries are not skipped here, so callers may receive streams for them too.
            // The enumeration is lazy, so the archive is only opened when the caller starts
            // iterating.
            foreach (ZipEntry entry in zipFile)
            {
                yield return zipFile.GetInputStream(entry);
            }
        }

        /// <summary>
        /// Zips the contents of a folder, including sub folders, into a stream.
        /// </summary>
        /// <param name="folder">The folder to zip.</param>
        /// <param name="outputStream">The stream to write the archive to.</param>
        public static void ZipFolder(string folder, Stream outputStream)
        {
            var zipStream = new ZipOutputStream(outputStream);
            // Finish writes the central directory and Close also closes the caller's output
            // stream.
            zipStream.SetLevel(9);
            ZipFolder(folder, folder, zipStream);
            zipStream.Finish();
            zipStream.Close();
        }

        private static void ZipFolder(string RootFolder, string CurrentFolder, ZipOutputStream zStream)
        {
            // Subfolders are written before the current folder's own files. Empty folders get no
            // entry, because only files are added.
            foreach (var subFolder in Directory.GetDirectories(CurrentFolder))
            {
                ZipFolder(RootFolder, subFolder, zStream);
            }

            // For the root folder this gives "/". For "C:\a" under root "C:\" it gives "a/".
            var relativePath = CurrentFolder.Substring(RootFolder.Length) + "/";

            foreach (var file in Directory.GetFiles(CurrentFolder))
            {
                AddFileToZip(zStream, relativePath, file);
            }
        }

        private static void AddFileToZip(ZipOutputStream zStream, string relativePath, string file)
        {
            var fileInfo = new FileInfo(file);
            var buffer = new byte[4096];
            // A relative path of length one is the root's "/", so root files are stored without a
            // leading slash. CleanName turns backslashes into forward slashes.
            var entry = new ZipEntry(ZipEntry.CleanName((relativePath.Length > 1 ? relativePath : string.Empty) + Path.GetFileName(file)));
            entry.DateTime = fileInfo.LastWriteTime;
            // The size is set before PutNextEntry so the entry header records it up front.
            entry.Size = fileInfo.Length;
            zStream.PutNextEntry(entry);

            using (var fileStream = File.OpenRead(file))
            {
                int bytesRead;
                do
                {
                    bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    // The last pass writes zero bytes, which does nothing.
                    zStream.Write(buffer, 0, bytesRead);
                }
                while (bytesRead > 0);
            }

            zStream.CloseEntry();
        }

        /// <summary>
        /// Compresses a string and wraps it base64 encoded in an xml element for web service transfer.
        /// </summary>
        /// <param name="input">The string to compress.</param>
        /// <returns>The xml containing the compressed content.</returns>
        public static string ZipAndWrapWsXml(string input)
        {
            var document = new XmlDocument();
            var element = document.CreateElement("ZippedContent");
            document.AppendChild(element);
            // If Compress fails it returns null and ToBase64String throws, so this method has no
            // fallback, unlike UnZipWsXml. CDATA is safe here because base64 text never contains
            // "]]>".
            var cdata = document.CreateCDataSection(Convert.ToBase64String(Compress(input)));
            element.AppendChild(cdata);

            var stringWriter = new StringWriter();
            // XmlWriter.Create adds an XML declaration, and the StringWriter makes it say utf-16.
            var xmlWriter = XmlWriter.Create(stringWriter);
            document.WriteTo(xmlWriter);
            xmlWriter.Flush();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Unwraps and decompresses xml created by <see cref="ZipAndWrapWsXml"/>.
        /// </summary>
        /// <param name="input">The xml containing the compressed content.</param>
        /// <returns>The decompressed string, or the input if it could not be unwrapped.</returns>
        public static string UnZipWsXml(string input)
        {
            try
            {
                var document = new XmlDocument();
                // With no resolver, external entities and DTDs are not fetched while loading.
                document.XmlResolver = null;
                document.LoadXml(input);
                // Only a root whose first child is a CDATA section is unwrapped. Anything else is
                // treated as plain text and returned unchanged.
                if (document.DocumentElement != null && document.DocumentElement.FirstChild != null && document.DocumentElement.FirstChild is XmlCDataSection)
                {
                    var bytes = Decompress(Convert.FromBase64String(document.DocumentElement.FirstChild.Value));
                    if (bytes != null)
                    {
                        return Encoding.Default.GetString(bytes);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("UnZipWsXml failed!\r\n", ex);
            }

            // Returning the original input on any failure means plain, unzipped text passes
            // through untouched.
            return input;
        }
    }
}
