/*
 * Checks the library one piece at a time: profile save and load, global settings persistence,
 * token substitution and schedule segments. Whatever a test writes, it removes or restores. The
 * saved profile is deleted in finally, the settings loaded first are saved back, and the temporary
 * token folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obnevio.ImportAgent.Library;
using Xunit;

namespace ImportAgentLibrary.Tests
{
    /// <summary>
    /// One test per job of the Import Agent library, run behind the licence check.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void ProfileRoundTripsThroughSerializerWithSealedPassword()
        {
            // A unique name keeps the saved profile from clashing with any existing one.
            string name = "Test profile " + Guid.NewGuid().ToString("N");
            ProfileSerializer.UpdateNamePathDict();
            Profile profile = new Profile(name, name, true);
            profile.strMonitoredDirectory = "/tmp/ia-in";
            profile.strServer = "localhost";
            profile.strRepository = "Repo";
            profile.strUsername = "importer";
            profile.strPassword = "Pa55-w0rd!";
            profile.strTemplate = "Invoices";
            profile.strLfFolder = "\\Imports\\%(Date)";
            profile.bAllFiles = false;
            profile.bImportMonoChromeImage = true;
            profile.scFilter.Add("*.pdf");
            profile.scFilter.Add("*.tif");
            profile.ldFields.AddOrUpdateValue("Customer", "%(Filename)");
            profile.ldFields.AddOrUpdateValue("Keywords", "a");
            // The second call appends, so Keywords holds the values a and b, which the asserts
            // check in that order.
            profile.ldFields.AddOrUpdateValue("Keywords", "b");
            profile.ldTags.Add("Inbox", "from import");
            // The segment runs from Monday 08:00 to Friday 18:30; the asserts check its end day
            // and minute.
            profile.schedule.Add(new ScheduleSegment(new TimeOfWeek(DayOfWeek.Monday, 8, 0), new TimeOfWeek(DayOfWeek.Friday, 18, 30)));

            ProfileSerializer.Save(profile);
            ProfileSerializer.UpdateNamePathDict();
            string path = ProfileSerializer.GetProfileFullPath(name);
            try
            {
                // The saved file must not contain the password in plain text, yet loading must
                // give it back unchanged.
                Assert.DoesNotContain("Pa55-w0rd!", File.ReadAllText(path));

                Profile loaded = ProfileSerializer.LoadProfile(name);
                Assert.Equal("Pa55-w0rd!", loaded.strPassword);
                Assert.Equal("/tmp/ia-in", loaded.strMonitoredDirectory);
                Assert.Equal("Invoices", loaded.strTemplate);
                Assert.Equal("\\Imports\\%(Date)", loaded.strLfFolder);
                Assert.False(loaded.bAllFiles);
                Assert.True(loaded.bImportMonoChromeImage);
                Assert.Equal(new[] { "*.pdf", "*.tif" }, new List<string>(new[] { loaded.scFilter[0], loaded.scFilter[1] }));
                // The lookups use "customer" and "INBOX", so field and tag names must match
                // regardless of case.
                Assert.Equal(new List<string> { "%(Filename)" }, loaded.ldFields["customer"]);
                Assert.Equal(new List<string> { "a", "b" }, loaded.ldFields["Keywords"]);
                Assert.Equal("from import", loaded.ldTags["INBOX"]);
                ScheduleSegment segment = (ScheduleSegment)loaded.schedule[0];
                Assert.Equal(DayOfWeek.Friday, segment.twTo.day);
                Assert.Equal(30, segment.twTo.minute);
            }
            finally
            {
                ProfileSerializer.DeleteProfile(name);
            }
        }

        [Fact]
        public void GlobalSettingsAreSavedAndLoadedThroughPersistence()
        {
            Settings original = Persistence.LoadSettings();
            // A second, separate load is the one edited, so original keeps the values to restore
            // in finally.
            Settings settings = Persistence.LoadSettings();
            settings.lInterval = 25;
            settings.lMinimumAge = 45;
            // "tif, .png" parses to tif and png, with the space trimmed and the leading dot
            // dropped.
            settings.scImageExtensions = Settings.ParseExtensionsString("tif, .png");
            settings.nImportOrder = Settings.ImportOrder.Alphabetical;
            settings.bImportXmlFiles = true;
            settings.exceptionFolder = "/tmp/ia-exceptions";
            settings.DccOcrSettings.Ocr_Language = "German";
            settings.DccOcrSettings.Ocr_RotationType = 2;
            settings.UseDccOcr = true;
            settings.Save();
            try
            {
                AssertLoaded(Persistence.LoadSettings());
            }
            finally
            {
                original.Save();
            }
        }

        private static void AssertLoaded(Settings loaded)
        {
            Assert.Equal(25, loaded.lInterval);
            Assert.Equal(45, loaded.lMinimumAge);
            Assert.Equal(new[] { "tif", "png" }, new[] { loaded.scImageExtensions[0], loaded.scImageExtensions[1] });
            Assert.Equal(Settings.ImportOrder.Alphabetical, loaded.nImportOrder);
            Assert.True(loaded.bImportXmlFiles);
            Assert.Equal("/tmp/ia-exceptions", loaded.exceptionFolder);
            Assert.Equal("German", loaded.DccOcrSettings.Ocr_Language);
            Assert.Equal(2, loaded.DccOcrSettings.Ocr_RotationType);
            Assert.True(loaded.UseDccOcr);
            Assert.False(Persistence.SaveSettings(loaded));
        }

        [Fact]
        public void FileTokensAreSubstituted()
        {
            string monitor = Path.Combine(Path.GetTempPath(), "ia-tokens-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(monitor, "scans", "report.final.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "%PDF-1.4");
            // A fixed local write time gives %(FileModified,yyyy-MM-dd) a known result.
            File.SetLastWriteTime(file, new DateTime(2021, 3, 14, 12, 0, 0, DateTimeKind.Local));
            try
            {
                Token token = new Token();
                token.RegisterAllTokens();
                IAFileTokenSubstituteContext context = new IAFileTokenSubstituteContext(monitor, new LongFileInfo(file), "importer");

                // Worked through for report.final.pdf: Filename drops only the last extension,
                // giving report.final. $Extension$ is a second token syntax and gives pdf without
                // the dot. Subdirectory is the path below the monitored folder, here scans.
                // Username comes from the context, and %% becomes a single %.
                string result = token.Parse("%(Filename) [$Extension$] %(Subdirectory) %(FileModified,yyyy-MM-dd) %(Username) 100%%", context);

                Assert.Equal("report.final [pdf] scans 2021-03-14 importer 100%", result);
                Assert.Equal("report.final", token.ParseFieldValue("%(Filename)", context));
            }
            finally
            {
                Directory.Delete(monitor, true);
            }
        }

        [Fact]
        public void ScheduleTellsWhetherATimeIsInside()
        {
            // A segment from Friday 22:00 to Monday 06:00 wraps across the week's end. It is read
            // back through its save string, so Parse and GetSaveString are checked together.
            Schedule schedule = Schedule.Parse(new ScheduleSegment(new TimeOfWeek(DayOfWeek.Friday, 22, 0), new TimeOfWeek(DayOfWeek.Monday, 6, 0)).GetSaveString() + "|||");
            ScheduleSegment weekend = (ScheduleSegment)schedule[0];

            Assert.True(weekend.IsWithinSegment(new TimeOfWeek(DayOfWeek.Sunday, 10, 0)));
            // The end time counts as inside: 06:00 is in and 06:01 is out. Sunday is in only
            // because the segment wraps.
            Assert.True(weekend.IsWithinSegment(new TimeOfWeek(DayOfWeek.Monday, 6, 0)));
            Assert.False(weekend.IsWithinSegment(new TimeOfWeek(DayOfWeek.Monday, 6, 1)));
            Assert.False(weekend.IsWithinSegment(new TimeOfWeek(DayOfWeek.Wednesday, 12, 0)));
        }
    }
}
