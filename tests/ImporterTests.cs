/*
 * Runs the importer end to end: each test seeds rows in tblItems, tblThemes and tblDocuments plus
 * matching files under its own temporary root, then runs the program once or twice and checks the
 * log lines and the rows it wrote. The constructor empties the tables and points both folder
 * settings at that root. Run writes the shipped configuration, with those settings applied, into
 * one copy of the program folder shared by all tests, so editing _settings before Run only affects
 * that test's runs. Mandator names get a fresh Guid because mandators are never cleared, so log
 * assertions only match the test's own rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Dapper;
using Veldabex.DataAccess;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs WBTImporter.exe under Mono on the stand-in database and temporary folders.
    /// </summary>
    public class ImporterTests : IDisposable
    {
        /// <summary>
        /// Lazy makes CopyProgram run once, on the first Run, and every later test reuses that
        /// folder; only its config file is rewritten per run.
        /// </summary>
        private static readonly Lazy<string> ProgramFolder = new Lazy<string>(CopyProgram);

        /// <summary>
        /// Smallest manifest the tests need: the first test checks that its identifier "MANIFEST-1"
        /// and the resource href "index.html" are stored on the theme row.
        /// </summary>
        private const string Manifest = "<manifest identifier=\"MANIFEST-1\" xmlns=\"http://www.imsglobal.org/xsd/imscp_v1p1\"><organizations default=\"ORG\"><organization identifier=\"ORG\"><title>Course</title>" +
            "<item identifier=\"I1\" identifierref=\"R1\"><title>Start</title></item></organization></organizations><resources><resource identifier=\"R1\" type=\"webcontent\" href=\"index.html\" /></resources></manifest>";

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own root and Dispose removes
        /// only that test's files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "importer-" + Guid.NewGuid());
        private readonly Dictionary<string, string> _settings;

        public ImporterTests()
        {
            // The content, theme and document tables are cleared before tblItems, whose ids the
            // theme and document rows reuse through AddItem.
            TestDatabase.Execute("DELETE FROM tblItemContents; DELETE FROM tblThemes; DELETE FROM tblDocuments; DELETE FROM tblItems", null);
            // Each key here must exist exactly once in the shipped config because Run looks it up
            // with Single; setting a value to null makes Run remove the key.
            _settings = new Dictionary<string, string>
            {
                { "documentsfolderUNC", Path.Combine(_root, "documents") },
                { "themesfolderUNC", Path.Combine(_root, "themes") }
            };
        }

        public void Dispose()
        {
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        /// <summary>
        /// Only .dll and .exe files are copied; Run saves the config into this folder separately,
        /// after applying the settings.
        /// </summary>
        private static string CopyProgram()
        {
            string folder = Path.Combine(Path.GetTempPath(), "importer-program-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            return folder;
        }

        /// <summary>
        /// Runs the program with the shipped configuration, the test's folders and the given
        /// settings changed (null removes one), and returns what it logged.
        /// </summary>
        private string Run(params string[] args)
        {
            // The shipped config is loaded fresh on each call, so a key removed for one test never
            // carries over to the next.
            var config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WBTImporter.exe.config"));
            var appSettings = config.Root.Element("appSettings");
            foreach (var setting in _settings)
            {
                // Single throws if the key is missing or duplicated, failing the test before the
                // program starts.
                var element = appSettings.Elements("add").Single(e => (string)e.Attribute("key") == setting.Key);
                if (setting.Value == null)
                {
                    element.Remove();
                }
                else
                {
                    element.SetAttributeValue("value", setting.Value);
                }
            }

            config.Save(Path.Combine(ProgramFolder.Value, "WBTImporter.exe.config"));
            // Arguments are joined with spaces and not quoted, so each one must be a single token
            // such as -v or -q.
            var start = new ProcessStartInfo("mono", "WBTImporter.exe " + string.Join(" ", args))
            {
                WorkingDirectory = ProgramFolder.Value,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // MONO_IOMAP=all lets Mono resolve paths regardless of case and backslash separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // All output is read before WaitForExit, so the child cannot block on a full
                // redirected pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Every run, including ones that log errors, must reach the stop message;
                // otherwise the program ended early.
                Assert.Contains("INFO  Stopped", output);
                return output;
            }
        }

        private static Guid AddItem(string title)
        {
            var id = Guid.NewGuid();
            TestDatabase.Execute("INSERT INTO tblItems (id, title) VALUES (@id, @title)", new { id, title });
            return id;
        }

        private Guid AddTheme(Guid mandatorId, string title, string importPath, string manifest)
        {
            var id = AddItem(title);
            // Worked example: importedDate is two days back and the manifest is written one day
            // back, so the manifest is newer and the first run imports it; that run sets
            // importedDate to now, so the second run finds it up to date.
            TestDatabase.Execute("INSERT INTO tblThemes (id, mandator_id, importPath, importedDate) VALUES (@id, @mandatorId, @importPath, @importedDate)",
                new { id, mandatorId, importPath, importedDate = DateTime.Now.AddDays(-2) });
            // With a null manifest no folder is created, which is how the missing-manifest test
            // gets its error.
            if (manifest != null)
            {
                string folder = Path.Combine(_root, "themes", mandatorId.ToString(), importPath);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "imsmanifest.xml"), manifest);
                File.SetLastWriteTime(Path.Combine(folder, "imsmanifest.xml"), DateTime.Now.AddDays(-1));
            }

            return id;
        }

        private Guid AddDocument(Guid mandatorId, string title, string folderName)
        {
            var id = AddItem(title);
            // The row has no version yet and a weight of 3, which the test checks is kept after
            // import.
            TestDatabase.Execute("INSERT INTO tblDocuments (id, mandator_id, href, folderName, weight) VALUES (@id, @mandatorId, @href, @folderName, 3)",
                new { id, mandatorId, href = folderName + "/file.pdf", folderName });
            string folder = Path.Combine(_root, "documents", mandatorId.ToString(), folderName);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "file.pdf"), "pdf");
            // The file is dated five minutes back so it is older than the run; the test expects
            // version 1 on the first run and up to date on the second.
            File.SetLastWriteTime(Path.Combine(folder, "file.pdf"), DateTime.Now.AddMinutes(-5));
            return id;
        }

        private static Guid AddMandatorWithAdmin(string name)
        {
            var mandatorId = TestDatabase.AddMandator(name);
            // The admin user appears as 'Admin, Ann (admin)' in import errors, and a mandator
            // without one (Orphan) fails to import.
            TestDatabase.AddUser(mandatorId, "admin", "Ann", "Admin");
            return mandatorId;
        }

        private static int Count(string output, string text)
        {
            // The text is escaped so characters such as '.' match literally, and counting tells a
            // message logged twice from one logged once.
            return Regex.Matches(output, Regex.Escape(text)).Count;
        }

        [Fact]
        public void ChangedThemeIsImportedOnceThenUpToDate()
        {
            string mandator = "Themes " + Guid.NewGuid();
            var themeId = AddTheme(AddMandatorWithAdmin(mandator), "Course One", "course1", Manifest);

            string output = Run("-v");
            Assert.Contains($"Importing Course One for mandator {mandator}", output);
            Assert.Contains("Number of themes processed: 1 imported: 1, errors: 0", output);
            using (var connection = Database.CreateConnection())
            {
                var theme = connection.QuerySingle("SELECT manifestIdentifier, href, trackableHandling, importedDate FROM tblThemes WHERE id = @themeId", new { themeId });
                Assert.Equal("MANIFEST-1", (string)theme.manifestidentifier);
                Assert.Equal("index.html", (string)theme.href);
                Assert.Equal(0, (int)theme.trackablehandling);
                // importedDate was seeded two days back, so a value within the last hour shows the
                // import rewrote it.
                Assert.True((DateTime)theme.importeddate > DateTime.Now.AddHours(-1));
            }

            // The up-to-date lines are only asserted after runs with -v.
            output = Run("-v");
            Assert.Contains($"{mandator}: 'Course One' is up to date.", output);
            Assert.Contains("Number of themes processed: 1 imported: 0, errors: 0", output);
        }

        [Fact]
        public void DocumentGetsANewVersionOnceThenUpToDate()
        {
            string mandator = "Documents " + Guid.NewGuid();
            var mandatorId = AddMandatorWithAdmin(mandator);
            var documentId = AddDocument(mandatorId, "Doc One", "doc1");

            string output = Run();
            Assert.Contains($"Create new content version of Doc One for mandator {mandator}", output);
            Assert.Contains("Number of documents processed: 1 imported: 1, errors: 0", output);
            using (var connection = Database.CreateConnection())
            {
                var document = connection.QuerySingle("SELECT d.version, d.weight, d.importedBy_user_id, i.title FROM tblDocuments d INNER JOIN tblItems i ON i.id = d.id WHERE d.id = @documentId", new { documentId });
                Assert.Equal(1, (int)document.version);
                Assert.Equal(3, (int)document.weight);
                Assert.NotNull(document.importedby_user_id);
                Assert.Equal(1, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM tblItemContents WHERE item_id = @documentId AND version = 1", new { documentId }));
            }

            output = Run("-v");
            Assert.Contains($"{mandator}: 'Doc One' is up to date.", output);
            Assert.Contains("Number of documents processed: 1 imported: 0, errors: 0", output);
        }

        [Fact]
        public void MissingManifestOrDocumentIsAnErrorButOnlyAWarningWhenQuiet()
        {
            var mandatorId = AddMandatorWithAdmin("Missing " + Guid.NewGuid());
            AddTheme(mandatorId, "Lost", "lost", null);
            AddDocument(mandatorId, "Gone", "gone");
            // The row and folder remain but the file is gone, so the importer cannot find the
            // document.
            File.Delete(Path.Combine(_root, "documents", mandatorId.ToString(), "gone", "file.pdf"));

            string output = Run();
            Assert.Contains("ERROR Manifestfile ", output);
            Assert.Contains("Number of themes processed: 1 imported: 0, errors: 1", output);
            Assert.Contains("ERROR Failed to find document 'Gone'", output);
            Assert.Contains("Number of documents processed: 1 imported: 0, errors: 1", output);

            // With -q the same two problems are logged as warnings and no longer counted as
            // errors.
            output = Run("-q");
            Assert.Contains("WARN  Manifestfile ", output);
            Assert.Contains("Number of themes processed: 1 imported: 0, errors: 0", output);
            Assert.Contains("WARN  Failed to find document 'Gone'", output);
            Assert.Contains("Number of documents processed: 1 imported: 0, errors: 0", output);
        }

        [Fact]
        public void MissingDefaultUserStopsEachPass()
        {
            AddTheme(AddMandatorWithAdmin("No user " + Guid.NewGuid()), "Course", "course", Manifest);
            // Removing DefaultUser stops both the theme pass and the document pass, hence the
            // message twice and no summary line.
            _settings["DefaultUser"] = null;

            string output = Run();
            Assert.Equal(2, Count(output, "Nothing done. DefaultUser value not defined in configuration file."));
            Assert.DoesNotContain("Number of", output);
        }

        [Fact]
        public void FaultyRowsAreLoggedAndTheOthersGoOn()
        {
            var mandatorId = AddMandatorWithAdmin("Faults " + Guid.NewGuid());
            AddTheme(mandatorId, "Good", "good", Manifest);
            // "<manifest" is truncated XML that cannot be parsed, and Orphan's mandator has no
            // admin user; both fail while Good still imports, giving 3 processed, 1 imported and 2
            // errors.
            AddTheme(mandatorId, "Broken", "broken", "<manifest");
            AddTheme(TestDatabase.AddMandator("Nobody " + Guid.NewGuid()), "Orphan", "orphan", Manifest);
            AddDocument(mandatorId, "First", "first");
            AddDocument(mandatorId, "Second", "second");
            // Removing the documents folder setting makes every document fail, but each one is
            // still processed and counted.
            _settings["documentsfolderUNC"] = null;

            string output = Run();
            Assert.Contains("imsmanifest.xml' can't be read", output);
            Assert.Contains("ERROR Failed to import manifest for path 'broken', user 'Admin, Ann (admin)'", output);
            Assert.Contains("Error in handling theme Orphan.", output);
            Assert.Contains("Number of themes processed: 3 imported: 1, errors: 2", output);
            Assert.Contains("Error in handling document First. Following problem Document folder definition missing in configuration file.", output);
            Assert.Contains("Error in handling document Second.", output);
            Assert.Contains("Number of documents processed: 2 imported: 0, errors: 2", output);
        }
    }
}
