/*
 * Tests three jobs of the configuration program with no window open. The options dialog's OK saves
 * a display language that a fresh view model then reads back. The server options dialog writes an
 * SMTP port through ConfigProvider. The log-in dialog lists servers found under a temporary
 * repository root, and RepositoryInfoProvider reads templates and tags from that repository. The
 * repository test builds tab-separated users, fields, templates and tags files under
 * OBNEVIO_REPOSITORY_ROOT, then clears both the variable and the directory in finally.
 */
using System;
using System.IO;
using Obnevio.EmailArchive.ConfigUtility.Dialogs;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using Obnevio.EmailArchive.Models;
using Obnevio.RepositoryAccess;
using Xunit;

namespace EmailArchive.ConfigUtility.Tests
{
    /// <summary>
    /// The configuration program's jobs through the view models that touch no WPF type at run time.
    /// </summary>
    public class ConfigUtilityTests
    {
        [Fact]
        public void ConfigOptionsSaveTheDisplayLanguage()
        {
            var options = new EADialogConfigOptionsViewModel();
            var closed = false;
            options.CloseRequested += (s, e) => closed = true;
            options.Language = "fr-FR";
            options.OKCommand.Execute(null);
            Assert.True(closed);
            // Reading Language from a new instance checks that OK stored the value where a new
            // view model loads it from, not only in the first object.
            Assert.Equal("fr-FR", new EADialogConfigOptionsViewModel().Language);
        }

        [Fact]
        public void ServerOptionsSaveTheSmtpPort()
        {
            // Resets the stored configuration first, so the port read back can only come from this
            // OK.
            ConfigProvider.SaveConfiguration(new Configuration());
            var options = new EADialogServerOptionsViewModel { Port = "2525" };
            options.OKCommand.Execute(null);
            Assert.Equal(2525, ConfigProvider.GetConfiguration().Smtp.Port);
        }

        [Fact]
        public void LoginListsServersAndTheRepositoryIsRead()
        {
            var root = Path.Combine(Path.GetTempPath(), "ea-config-" + Guid.NewGuid().ToString("N"));
            var repo = Path.Combine(root, "lfserver", "Mail");
            Directory.CreateDirectory(repo);
            File.WriteAllText(Path.Combine(repo, "users.txt"), "admin\tsecret\n");
            File.WriteAllText(Path.Combine(repo, "fields.txt"), "Sender\tString\t100\t\t\t\t\n");
            // The asterisk after Sender marks the field as required, which the IsRequired
            // assertion below checks.
            File.WriteAllText(Path.Combine(repo, "templates.txt"), "Email\tSender*\n");
            File.WriteAllText(Path.Combine(repo, "tags.txt"), "Archived\tmail archive\t\n");
            Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", root);
            try
            {
                var login = new EADialogLoginViewModel();
                login.LoadAllServers(true);
                Assert.Contains("lfserver", login.Servers);
                var session = new Session();
                session.LogIn("admin", "secret", new RepositoryRegistration(new Server("lfserver"), "Mail"));
                using (var provider = new RepositoryInfoProvider(session))
                {
                    Assert.Equal(new[] { "Email" }, provider.GetTemplateNames());
                    Assert.True(provider.GetTemplate("Email").Fields[0].IsRequired);
                    Assert.Equal("Archived", provider.GetAllTags()[0].Name);
                }
            }
            finally
            {
                // Cleared before the delete so that later tests in the same process see no
                // repository root.
                Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", null);
                Directory.Delete(root, true);
            }
        }
    }
}
