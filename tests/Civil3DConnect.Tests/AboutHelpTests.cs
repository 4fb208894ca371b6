using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Civil3DConnect.UI;
using Cyvovo.Novapoint.NDAPI;
using Xunit;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// MILEREX_About (Civil3dEntitiesManager.About shows the WinForms AboutForm) and MILEREX_Help
    /// (Commands.Help has the shell open the help page).
    /// </summary>
    public class AboutHelpTests : PluginFixture
    {
        [Fact]
        public void AboutShowsTheConnectorAndQuadriVersions()
        {
            DCM_NDAPI.Instance.MainApplicationVersion = new Version(26, 2, 41000, 3);
            string connector = null, quadri = null;
            using var form = new AboutForm();
            form.Shown += (sender, e) =>
            {
                connector = form.Controls["m_lblConnectorVersion"].Text;
                quadri = form.Controls["m_lblQuadriVersion"].Text;
                ((Button)form.Controls["m_btnClose"]).PerformClick();
            };

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            Assert.Equal("Quadri Connector for Civil 3D " + typeof(AboutForm).Assembly.GetName().Version, connector);
            Assert.Equal($"Quadri version: 26.2.41000.3 API version: {DCM_NDAPI.Instance.TaskConnectorVersion}", quadri);
        }

        /// <summary>
        /// Mono's shell-execute first tries to start the target as a program on PATH (its xdg-open
        /// fallback starts nothing in the Mono 6.8 here): a script at the help page's address,
        /// under a temporary folder put first on PATH, records that it was started; no network.
        /// </summary>
        [Fact]
        public void HelpOpensTheHelpPage()
        {
            const string helpPage = "https://community.example/communities/publiccommunity?CommunityKey=COMMUNITY_KEY";
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var record = folder + ".opened";
            var script = folder + "/" + helpPage;
            var path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            File.WriteAllText(script, $"#!/bin/sh\nprintf '%s' \"$0\" > '{record}.part' && mv '{record}.part' '{record}'\n");
            Process.Start("chmod", $"+x \"{script}\"").WaitForExit();
            try
            {
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                new Commands().Help();
                for (var wait = 0; wait < 100 && !File.Exists(record); wait++)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(script, File.ReadAllText(record));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
                File.Delete(record);
            }
        }
    }
}
