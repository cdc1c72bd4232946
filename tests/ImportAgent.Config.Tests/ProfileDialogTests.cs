using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ImportAgent.Config.Tests
{
    /// <summary>
    /// The profile dialog's job without its WPF window: a new profile built from the repository's
    /// lists is saved as the dialog's OK saves it, listed as the main window lists it, then removed.
    /// The session is the one RepositoryUtil would hold after the log-in (behind the licence check).
    /// </summary>
    public class ProfileDialogTests
    {
        [Fact]
        public void NewProfileFromTheTabsIsSavedListedAndRemoved()
        {
            Session session = MainWindowTests.OpenRepository(out string root);

            // What the tabs collect from the repository lists RepositoryUtil gives them, into the
            // profile the dialog saves; the tab view models themselves are in MainWindowTests.
            string name = "Config test " + Guid.NewGuid().ToString("N").Substring(0, 8);
            LFTemplateModel template = RepositoryUtil.RepUtil.GetAllTemplates().First(t => t.ValueName == "Invoice");
            IProfileInfo profile = new ProfileDetail { RASession = session, LFServerName = "srv", RepositoryName = "Repo1",
                UserName = "admin", UserPassword = "pw", ProfileName = name, MonitoredFolder = "/tmp/in",
                ImportFileFilterType = FilterType.SpecificFiles, ImportFilterFiles = new List<string> { "*.pdf", "*.tif" },
                LfVolume = RepositoryUtil.RepUtil.GetAllVolumes().Single().ValueName, UseAltFolder = FolderHandling.AlternateFolder,
                TemplateName = template.ValueName, DocLfTags = RepositoryUtil.RepUtil.GetAllTags(null).ToDictionary(t => t.TagName, t => ""),
                ConfiguredFields = new List<MetadataMappingModel> { new MetadataMappingModel { FieldName = template.Fields.Single().Name, FieldValue = new List<string> { "%(Filename)" } } },
                ImportAlways = false, ImportSchedules = new List<ScheduleSegment> { new ScheduleSegment(new TimeOfWeek(DayOfWeek.Monday, 8, 0), new TimeOfWeek(DayOfWeek.Monday, 17, 0)) },
                SplitLargeTextToPages = true, NumberOfLinesPerPage = 40, FailedProcessFolder = "/tmp/failed",
                DocHandle = Obnevio.ImportAgent.Config.Model.DocHandling.UpdateExistingDocWithAppending };
            ProfileSerializer.Save(profile.ConvertToLibProfile(name));

            ProfileSerializer.UpdateNamePathDict();
            Assert.Contains(name, ProfileSerializer.GetProfileNames());
            Profile saved = ProfileSerializer.LoadProfile(name, true);
            Assert.Equal("/tmp/in", saved.strMonitoredDirectory);
            Assert.Equal(new[] { "*.pdf", "*.tif" }, saved.scFilter.Cast<string>());
            Assert.Equal("VOL1", saved.strVolume);
            Assert.Equal(FolderHandling.AlternateFolder, saved.nFolderHandling);
            Assert.Equal("Invoice", saved.strTemplate);
            IProfileInfo edited = ProfileAdapterUtil.ConvertToConfigProfile(saved);
            Assert.Equal("%(Filename)", edited.ConfiguredFields.Single(f => f.FieldName == "Invoice No").FieldValue.Single());
            Assert.True(saved.ldTags.Contains("Reviewed"));
            Assert.False(saved.bImportAlways);
            Assert.Equal(1, saved.schedule.Count);
            Assert.Equal(40, saved.nLinesPerPage);
            Assert.Equal("/tmp/failed", saved.strFailedDirectory);
            Assert.Equal((int)Obnevio.ImportAgent.Config.Model.DocHandling.UpdateExistingDocWithAppending, (int)saved.nDocHandling);

            ProfileSerializer.DeleteProfile(name);
            ProfileSerializer.UpdateNamePathDict();
            Assert.DoesNotContain(name, ProfileSerializer.GetProfileNames());
            Directory.Delete(root, true);
        }
    }
}
