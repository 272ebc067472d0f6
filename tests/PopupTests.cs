/*
 * Drives the application's own startup path against a locally served repository, then checks which
 * message its popup showed and what the run stored. xUnit builds a new instance for each test, so
 * the constructor resets local data, options and the source copy every time. Run rebuilds the
 * served repository and hooks Application.Idle to read and close the popup. It then invokes the
 * non-public Program.Start by reflection. Policy and COptionsData.Create read back what the run
 * recorded.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Evritra.MCP.Core.Application;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageRepository;
using Microsoft.Win32;
using Xunit;

namespace Evritra.MCP.Tests
{
    /// <summary>
    /// MCP.exe's own path (Program.Start) against the served repository; the popup is closed as
    /// soon as it shows. Needs an X server ($DISPLAY).
    /// </summary>
    public class PopupTests
    {
        /// <summary>
        /// Registry key whose InstallDir value the privacy test swaps out and then restores.
        /// </summary>
        private const string McpKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus";
        private readonly string m_source = Path.Combine(TestEnvironment.WorkDir, "popup-source");
        private readonly string m_server = Path.Combine(TestEnvironment.WorkDir, "popup-server");

        public PopupTests()
        {
            TestEnvironment.Ensure();
            // The data folder is the parent of the local repository path, so deleting it drops
            // every stored message and policy and ShowCount starts at zero.
            string data = Path.GetDirectoryName(CMessageCenterConfiguration.Data.LocalRepositoryPath);
            if (Directory.Exists(data)) Directory.Delete(data, true);
            if (File.Exists(OptionsDataTests.OptionsFile)) File.Delete(OptionsDataTests.OptionsFile);
            if (Directory.Exists(m_source)) Directory.Delete(m_source, true);
            // A fresh copy for each test lets a test edit toc.xml without touching ContentDir or
            // later tests.
            TestEnvironment.CopyTree(TestEnvironment.ContentDir, m_source);
        }

        /// <summary>
        /// One run of MCP.exe; returns the name of the message the popup showed, or null.
        /// </summary>
        private string Run(bool tickDoNotShowAgain)
        {
            string shown = null;
            // Runs whenever the message loop goes idle. For the first visible Form1 it captures
            // the private m_message name, ticks the do-not-show box if asked, and closes the form.
            EventHandler closer = delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is Form1 && form.Visible)
                    {
                        shown = ((CMessage)Field(form, "m_message")).Name;
                        if (tickDoNotShowAgain) ((CheckBox)Field(form, "m_doNotShowCheckBox")).Checked = true;
                        form.Close();
                        break;
                    }
                }
            };

            // Rebuilt on every run, so edits made to m_source after the constructor reach the
            // server.
            TestEnvironment.BuildRepository(m_source, m_server);
            Application.Idle += closer;
            try
            {
                using (TestEnvironment.Serve(m_server))
                {
                    typeof(Form1).Assembly.GetType("Evritra.MCP.Core.Application.Program")
                        .GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
                }
            }
            finally
            {
                // Application.Idle is static, so the handler is detached even when Start throws;
                // otherwise it would close popups in later tests.
                Application.Idle -= closer;
            }
            return shown;
        }

        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static CMessagePolicy Policy(string name)
        {
            bool loaded = true;
            // The flag passed by ref is not read afterwards. A name missing from the repository
            // yields null.
            foreach (CMessage message in new CMessageRepositoryLocal().Load(null, ref loaded))
                if (message.Name == name) return message.GetPolicy(CMessage.McpUser);
            return null;
        }

        [Fact]
        public void SyncsShowsTheTopMessageAndRecordsIt()
        {
            // Taken before the run, so LastShown and MessageLastShown can be checked as set by
            // this run.
            DateTime before = DateTime.Now;
            Assert.Equal("SecurityNotice", Run(false));

            CMessagePolicy policy = Policy("SecurityNotice");
            Assert.Equal(1, policy.ShowCount);
            Assert.True(policy.LastShown >= before);
            // Welcome staying at zero shows that a single run presents only one message.
            Assert.Equal(0, Policy("Welcome").ShowCount);
            Assert.True(COptionsData.Create().MessageLastShown >= before);
        }

        [Fact]
        public void ASecondRunWithinTheMinimumDaysShowsNothingButCriticalNews()
        {
            COptionsData options = COptionsData.Create();
            // With only useful tips selected, Welcome is shown and the immediate second run shows
            // nothing. SecurityNotice still appears once all types are selected, although a
            // message was just shown.
            options.SelectedMessageTypes = MessageTypes.UsefulTips;
            options.Save();

            Assert.Equal("Welcome", Run(false));
            Assert.Null(Run(false));

            options = COptionsData.Create();
            options.SelectedMessageTypes = MessageTypes.AllMessages;
            options.Save();
            Assert.Equal("SecurityNotice", Run(false));
        }

        [Fact]
        public void ASingleRebootRequiredMessageGoesFirst()
        {
            string toc = File.ReadAllText(Path.Combine(m_source, "toc.xml"));
            // Appends a Reboot entry before the closing Toc tag. The copied Welcome folder gives
            // it content to pack into Reboot.cab, and it must win over SecurityNotice.
            File.WriteAllText(Path.Combine(m_source, "toc.xml"), toc.Replace("</Toc>",
                "<Msg><Name>Reboot</Name><Path>Reboot.cab</Path><MetadataLastModified>2024-07-01T00:00:00Z</MetadataLastModified>" +
                "<ContentsLastModified>2024-07-01T00:00:00Z</ContentsLastModified><Type>16</Type><Priority>1</Priority><Offline>True</Offline></Msg></Toc>"));
            TestEnvironment.CopyTree(Path.Combine(m_source, "Welcome"), Path.Combine(m_source, "Reboot"));

            Assert.Equal("Reboot", Run(false));
        }

        [Fact]
        public void DoNotShowAgainKeepsThatMessageFromComingBack()
        {
            Assert.Equal("SecurityNotice", Run(true));
            // The tick is saved both on the message's policy and as a user-wide option.
            Assert.True(Policy("SecurityNotice").DoNotShowAgain);
            Assert.True(COptionsData.Create().UserCheckedDoNotShowAgain);

            // Critical news skips the minimum days between messages, so only the box holds it back.
            Assert.Null(Run(false));
        }

        [Fact]
        public void APrivacyCheckerThatSaysNoKeepsThePopupAway()
        {
            string installDir = Path.Combine(TestEnvironment.WorkDir, "install-refusing");
            Directory.CreateDirectory(installDir);
            string checker = Path.Combine(installDir, "PrivacyCheck.exe");
            // The stub drains standard input and exits 0. ProgramsTests expects exit code 1 where
            // the popup may interrupt, and here 0 must keep it away.
            File.WriteAllText(checker, "#!/bin/sh\ncat > /dev/null\nexit 0\n");
            TestEnvironment.Run("chmod", "+x \"" + checker + "\"", null);

            // Pointing InstallDir at the stub folder is how the run is made to find this checker.
            // The finally block restores the real folder for later tests in this process.
            Registry.SetValue(McpKey, "InstallDir", installDir);
            try
            {
                Assert.Null(Run(false));
                // A popup held back must not be counted as shown.
                Assert.Equal(0, Policy("SecurityNotice").ShowCount);
            }
            finally
            {
                Registry.SetValue(McpKey, "InstallDir", TestEnvironment.InstallDir);
            }
        }
    }
}
