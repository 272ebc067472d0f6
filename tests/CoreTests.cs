/*
 * xUnit tests for the core library: TOC parsing, the download and display filters, the local
 * repository's storage and integrity checks, message equality, the decompression add-in factory,
 * the registry-based configuration, and the message control's script host. The Sample helpers
 * create a fresh folder under TestEnvironment.WorkDir per name and build plain messages. Classes
 * that read configuration or the repository call TestEnvironment.Ensure before using them.
 * LocalRepositoryTests deletes the shared repository folder in its constructor, so each of its
 * tests starts from an empty repository.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.DecompressionAddIn;
using Evritra.MCP.Core.Engine;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageControl;
using Evritra.MCP.Core.MessageFilter;
using Evritra.MCP.Core.MessageRepository;
using Evritra.TVT.Core.Logging;
using Evritra.TVT.Core.Sys;
using Xunit;

namespace Evritra.MCP.Tests
{
    /// <summary>
    /// An add-in the factory can load from this test assembly; it claims the extension "tst".
    /// </summary>
    public class CTestAddIn : CDecompressionAddIn
    {
        public CTestAddIn()
        {
            // The extension list is registered in the constructor, so the add-in reports "tst" as
            // soon as the factory has created it.
            ArrayList extensions = new ArrayList();
            GetSupportedExtentions(extensions);
            SetSupportedExtentions(extensions);
        }

        public override bool GetSupportedExtentions(ArrayList supportedExtList)
        {
            supportedExtList.Add("tst");
            return true;
        }

        public override bool Decompress(string pathToCabFile, string uncompressLocation)
        {
            // Never extracts anything; the tests only check which add-in the factory picks.
            return false;
        }
    }

    internal static class Sample
    {
        public static string Folder(string name)
        {
            string folder = Path.Combine(TestEnvironment.WorkDir, name);
            // Deletes leftovers first, so a second call with the same name returns an empty
            // folder.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static CMessage Message(string name)
        {
            CMessage message = new CMessage();
            message.Name = name;
            // Both timestamps get one fixed value, so results do not depend on when the tests run.
            message.MetadataLastModified = message.ContentsLastModified = new DateTime(2026, 1, 1);
            return message;
        }

        /// <summary>
        /// Adds the messages to the local repository, as a sync does, and saves it.
        /// </summary>
        public static void Store(params CMessage[] messages)
        {
            CMessageRepositoryLocal local = new CMessageRepositoryLocal();
            bool loaded = true;
            // Loads first so that Add merges into what is already stored rather than starting
            // over.
            local.Load(null, ref loaded);
            Assert.True(local.Add(new ArrayList(messages), true));
            Assert.True(local.Save());
        }

        public static string Names(ArrayList messages)
        {
            string names = "";
            // Joins the names in list order, e.g. Notice and Plain give "Notice Plain", so one
            // string assertion checks both membership and order.
            foreach (CMessage message in messages) names += message.Name + " ";
            return names.Trim();
        }
    }

    public class TocParserTests
    {
        private static string Toc(string xml)
        {
            string file = Path.Combine(Sample.Folder("toc"), "toc.xml");
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void ParsesEveryValidMessageOnceWithItsMetadata()
        {
            // This message sets every field the assertions below check.
            string noticeXml = @"<Msg><Name>Notice</Name><Path>Notice.cab</Path>
    <MetadataLastModified>2024-06-01T10:00:00+02:00</MetadataLastModified><ContentsLastModified>2024-06-02T00:00:00Z</ContentsLastModified>
    <Type>8</Type><Priority>9</Priority><Offline>False</Offline><Repeat>3</Repeat><Frequency>2</Frequency>
    <Expires>2030-01-01T00:00:00</Expires><Cultures>en-US, no-such-culture</Cultures><Platform>x64.Linux.*.*,x86.*.*.*</Platform>
    <FormFactor>1</FormFactor><Log Level=""8"">delivered</Log><HideDoNotShow>true</HideDoNotShow></Msg>";
            // The second Msg lacks its Path, the third repeats the first
            string toc = Toc("<Toc>" + noticeXml +
                "<Msg><Name>NoPath</Name><MetadataLastModified>2024-06-01</MetadataLastModified><ContentsLastModified>2024-06-01</ContentsLastModified></Msg>" +
                noticeXml +
                "<Msg><NAME>Plain</NAME><Path>Plain.cab</Path><MetadataLastModified>2024-01-01</MetadataLastModified><ContentsLastModified>2024-01-01</ContentsLastModified><Type>0</Type></Msg></Toc>");

            ArrayList messages = new CTocFileParser(toc).ParseMessages();

            // NoPath is dropped for lacking its Path, and the repeated Notice is dropped as a
            // duplicate. Plain is still read although its name element is written NAME.
            Assert.Equal("Notice Plain", Sample.Names(messages));
            CMessage notice = (CMessage)messages[0];
            Assert.Equal("Notice.cab", notice.MessagePath);
            // 10:00 at +02:00 becomes 08:00, stored with Kind Utc.
            Assert.Equal(new DateTime(2024, 6, 1, 8, 0, 0), notice.MetadataLastModified);
            Assert.Equal(DateTimeKind.Utc, notice.MetadataLastModified.Value.Kind);
            Assert.Equal(MessageTypes.CriticalNews, notice.Type);
            Assert.Equal(9, notice.Priority);
            Assert.False(notice.Offline);
            Assert.Equal((short)3, notice.Repeat);
            Assert.Equal((short)2, notice.Frequency);
            Assert.Equal(FormFactors.Laptop, notice.FormFactor);
            Assert.Equal("delivered", notice.Log);
            Assert.Equal(LogLevel.Information, notice.LogLevel);
            Assert.True(notice.HideDoNotShow);
            // The unknown culture name is dropped, leaving only en-US.
            Assert.Equal(new[] { "en-US" }, Array.ConvertAll(notice.RetrieveCultures().ToArray(), c => ((CultureInfo)c).Name));
            Assert.Equal(new object[] { "x64.Linux.*.*", "x86.*.*.*" }, notice.RetrievePlatforms().ToArray());

            CMessage plain = (CMessage)messages[1];
            Assert.Equal(MessageTypes.UsefulTips, plain.Type);
            // Without Priority, Offline or Expires, Plain gets priority 5, Offline true and no
            // expiry; Type 0 reads as UsefulTips.
            Assert.Equal(5, plain.Priority);
            Assert.True(plain.Offline);
            Assert.Null(plain.Expires);
        }

        [Fact]
        public void MalformedXmlGivesNullAndAMissingFileThrows()
        {
            // Truncated XML gives null rather than an exception.
            Assert.Null(new CTocFileParser(Toc("<Toc><Msg><Name>Cut")).ParseMessages());

            string toc = Toc("<Toc/>");
            CTocFileParser parser = new CTocFileParser(toc);
            Assert.Empty(parser.ParseMessages());
            File.Delete(toc);
            // A missing file throws, both when parsing and in the constructor.
            Assert.Throws<FileNotFoundException>(() => parser.ParseMessages());
            Assert.Throws<FileNotFoundException>(() => new CTocFileParser(toc));
            // A parser built without a file throws InvalidDataException on parse.
            Assert.Throws<InvalidDataException>(() => new CTocFileParser().ParseMessages());
        }
    }

    public class FilterTests
    {
        public FilterTests()
        {
            TestEnvironment.Ensure();
        }

        private static string Filter(IMessageFilter filter, params CMessage[] messages)
        {
            ArrayList list = new ArrayList(messages);
            Assert.True(filter.Filter(list));
            return Sample.Names(list);
        }

        private static CMessage Message(string name, Action<CMessage> set)
        {
            CMessage message = Sample.Message(name);
            set(message);
            return message;
        }

        /// <summary>
        /// Records a user policy on the message, as if it had been shown before.
        /// </summary>
        private static CMessage Shown(string name, Action<CMessage> set, Action<CMessagePolicy> setPolicy)
        {
            CMessage message = Message(name, set);
            CMessagePolicy policy = message.GetPolicy(CMessage.McpUser);
            setPolicy(policy);
            message.AddPolicy(policy);
            return message;
        }

        [Fact]
        public void DownloadFilterDropsTestExpiredForeignAndOtherPlatformMessages()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Fixes the culture so that culture matching is predictable; the finally block
            // restores it.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // A pattern matching this machine's architecture and OS family, such as
                // "x64.Linux.*.*".
                string here = CSystem.PlatformInfo.ProcessorArchitecture + "." + CSystem.PlatformInfo.OSFamily + ".*.*";
                // Test and Expired are dropped, and so is French, since fr-FR does not match
                // en-GB. English passes through the neutral "en"; one matching culture is enough.
                // OtherOS is dropped, ThisPlatform passes because one of its patterns matches, and
                // the two-part "*.*" pattern is dropped.
                Assert.Equal("Plain Offer English ThisPlatform", Filter(new CMessageFilterDownload(),
                    Message("Plain", m => { }),
                    Message("Test", m => m.Test = true),
                    Message("Expired", m => m.Expires = DateTime.Now.AddDays(-1)),
                    Message("Offer", m => m.Type = MessageTypes.ExclusiveOffers),
                    Message("French", m => m.SetCultures(new ArrayList { new CultureInfo("fr-FR") })),
                    Message("English", m => m.SetCultures(new ArrayList { new CultureInfo("fr-FR"), new CultureInfo("en") })),
                    Message("OtherOS", m => m.SetPlatforms(new ArrayList { "*.NoSuchOS.*.*" })),
                    Message("ThisPlatform", m => m.SetPlatforms(new ArrayList { "*.NoSuchOS.*.*", here })),
                    Message("ShortPlatform", m => m.SetPlatforms(new ArrayList { "*.*" }))));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DownloadFilterPassesOnlyUpdatesNewerThanTheInstalledVersion()
        {
            // The registry's Version is 1.0.0.0 (stubs/install-registry.sh)
            Action<CMessage> update = m => m.Type = MessageTypes.UpdateThyself;
            Assert.Equal("UTS1.0.1 2.0", Filter(new CMessageFilterDownload(),
                Message("UTS1.0.1", update), Message("uts1.0.0.0", update), Message("0.9", update),
                Message("2.0", update), Message("UTSnext", update)));
        }

        [Fact]
        public void DownloadFilterWantsAKnownChassisForAFormFactor()
        {
            // A form factor value outside the enum throws rather than being filtered out.
            Assert.Throws<ArgumentOutOfRangeException>(() => Filter(new CMessageFilterDownload(), Message("Odd", m => m.FormFactor = (FormFactors)3)));
            // This part is checked only where the DMI tables cannot be read; then only the message
            // without a form factor passes.
            if (CSystem.MachineInfo == null)
            {
                // No DMI tables on this machine: the chassis is unknown
                Assert.Equal("Any", Filter(new CMessageFilterDownload(), Message("Any", m => { }),
                    Message("Laptop", m => m.FormFactor = FormFactors.Laptop), Message("Desktop", m => m.FormFactor = FormFactors.Desktop)));
            }
        }

        /// <summary>
        /// One message for each display rule; the two tests below filter the same set.
        /// </summary>
        private static CMessage[] DisplayCases()
        {
            return new CMessage[]
            {
                Message("Tip", m => { }),
                Message("Offer", m => m.Type = MessageTypes.ExclusiveOffers),
                Message("Later", m => m.Activate = DateTime.Now.AddDays(1)),
                Message("Irrelevant", m => m.Relevancy = "False"),
                Shown("Declined", m => { }, p => p.DoNotShowAgain = true),
                Shown("Repeated", m => m.Repeat = 2, p => p.ShowCount = 2),
                Shown("Again", m => m.Repeat = 2, p => p.ShowCount = 1),
                Shown("Recent", m => m.Frequency = 1, p => p.LastShown = DateTime.Now.AddHours(-2)),
                Shown("Due", m => m.Frequency = 1, p => p.LastShown = DateTime.Now.AddDays(-2)),
            };
        }

        [Fact]
        public void DisplayFilterKeepsTheAskedActiveRelevantMessagesTheUserMaySeeAgain()
        {
            // Offer's type was not asked for, Later is not active yet, Irrelevant's Relevancy is
            // "False", Declined was marked do-not-show-again, Repeated has used its two showings,
            // and Recent was shown within its Frequency. That leaves Tip, Again (one of two
            // showings) and Due (shown two days ago).
            Assert.Equal("Tip Again Due", Filter(new CMessageFilterDisplay(MessageTypes.UsefulTips | MessageTypes.CriticalNews, 0), DisplayCases()));
        }

        [Fact]
        public void IgnoreDisplayRulesLiftsOnlyTheShowLimits()
        {
            // With IgnoreDisplayRules the showing limits no longer apply, while the type,
            // activation and relevancy checks still drop Offer, Later and Irrelevant.
            Assert.Equal("Tip Declined Repeated Again Recent Due",
                Filter(new CMessageFilterDisplay(MessageTypes.UsefulTips, SearchOptions.IgnoreDisplayRules), DisplayCases()));
        }

        [Fact]
        public void AnUnsignedRelevancyProgramMakesTheMessageIrrelevant()
        {
            string folder = Sample.Folder("relevancy");
            // Starts like an executable but carries no signature, so verification fails and the
            // message counts as irrelevant.
            File.WriteAllText(Path.Combine(folder, "check.exe"), "MZ not signed");
            Assert.Equal("", Filter(new CMessageFilterDisplay(MessageTypes.UsefulTips, 0),
                Message("Checked", m => { m.MessagePath = folder; m.Relevancy = "check.exe /quiet"; })));
        }
    }

    public class LocalRepositoryTests
    {
        private readonly string m_repository;

        public LocalRepositoryTests()
        {
            TestEnvironment.Ensure();
            m_repository = CMessageCenterConfiguration.Data.LocalRepositoryPath;
            // Removes the repository so that each test starts with none stored.
            if (Directory.Exists(m_repository)) Directory.Delete(m_repository, true);
        }

        private static CMessage Source(string name)
        {
            string folder = Sample.Folder("source-" + name);
            Directory.CreateDirectory(Path.Combine(folder, "img"));
            // Each source holds the page and one file in a subfolder, two files in all.
            File.WriteAllText(Path.Combine(folder, CMessageControl.MessagePage), "<html>" + name + "</html>");
            File.WriteAllText(Path.Combine(folder, "img", "pic.png"), name);
            CMessage message = Sample.Message(name);
            message.MessagePath = folder;
            return message;
        }

        private static void Store(params CMessage[] messages)
        {
            CMessageRepositoryLocal local = new CMessageRepositoryLocal();
            bool loaded = true;
            // An absent repository loads as an empty list with loaded set to false.
            Assert.Empty(local.Load(null, ref loaded));
            Assert.False(loaded);
            Assert.True(local.Add(new ArrayList(messages), true));
            Assert.True(local.Save());
        }

        private static ArrayList Load(out bool loaded)
        {
            loaded = false;
            return new CMessageRepositoryLocal().Load(null, ref loaded);
        }

        [Fact]
        public void SavedMessagesLoadBackWithTheirFilesCopiedIntoTheRepository()
        {
            Store(Source("First"), Source("Second"));

            bool loaded;
            ArrayList messages = Load(out loaded);
            Assert.True(loaded);
            // Messages load back in the reverse of the order they were stored in.
            Assert.Equal("Second First", Sample.Names(messages));
            foreach (CMessage message in messages)
            {
                // Each message's files are copied into Messages under the repository, in a folder
                // named after the message.
                Assert.Equal(m_repository + "\\Messages\\" + message.Name, message.MessagePath);
                Assert.Equal("<html>" + message.Name + "</html>", File.ReadAllText(Path.Combine(message.MessagePath, CMessageControl.MessagePage)));
                // Both files are recorded with the message, the page and the one in the subfolder.
                Assert.Equal(2, message.RetrieveMessageFiles().Count);
            }
        }

        [Fact]
        public void ATamperedRepositoryFileDropsEveryMessage()
        {
            Store(Source("First"));
            // Overwriting the repository's hash fails the whole load: no messages, loaded false,
            // and their folders deleted.
            File.WriteAllText(m_repository + "\\LocalRepository.hash", "tampered");

            bool loaded;
            Assert.Empty(Load(out loaded));
            Assert.False(loaded);
            Assert.False(Directory.Exists(m_repository + "\\Messages\\First"));
        }

        [Fact]
        public void ATamperedMessageFileDropsThatMessage()
        {
            Store(Source("First"), Source("Second"));
            // Changing one stored file drops only its message and deletes that message's folder,
            // yet still reports loaded as false.
            File.AppendAllText(Path.Combine(m_repository + "\\Messages\\First", "img", "pic.png"), "changed");

            bool loaded;
            Assert.Equal("Second", Sample.Names(Load(out loaded)));
            Assert.False(loaded);
            Assert.False(Directory.Exists(m_repository + "\\Messages\\First"));
        }

        [Fact]
        public void AMessageIsStoredOnlyWithAllItsFiles()
        {
            CMessage missing = Sample.Message("Missing");
            missing.MessagePath = Path.Combine(TestEnvironment.WorkDir, "no-such-message");
            // The message whose source folder does not exist is not stored, while a name
            // containing a slash is kept; loaded stays true.
            Store(Source("News/Today"), missing);

            bool loaded;
            ArrayList messages = Load(out loaded);
            Assert.True(loaded);
            Assert.Equal("News/Today", Sample.Names(messages));
            Assert.Equal("<html>News/Today</html>", File.ReadAllText(Path.Combine(((CMessage)messages[0]).MessagePath, CMessageControl.MessagePage)));
        }

        [Fact]
        public void ARepositoryGivenAsAFileUriIsKeptInThatFolder()
        {
            string folder = Path.Combine(Sample.Folder("custom repository"), "store");
            bool loaded = true;
            // A file Uri, here one whose path contains a space, makes Load keep the repository in
            // that folder.
            new CMessageRepositoryLocal().Load(new Uri(folder), ref loaded);
            Assert.True(File.Exists(Path.Combine(folder, "LocalRepository.bin")));
        }
    }

    public class MessageTests
    {
        [Fact]
        public void EqualsMatchesOnlyAMessageOfTheSameNameAndSetPoliciesReportsSuccess()
        {
            CMessage message = Sample.Message("Tip");
            // Equality depends on the name alone; null and a plain string of the same name are not
            // equal.
            Assert.True(message.Equals(Sample.Message("Tip")));
            Assert.False(message.Equals(null));
            Assert.False(message.Equals("Tip"));

            CMessagePolicy policy = message.GetPolicy(CMessage.McpUser);
            policy.ShowCount = 2;
            // SetPolicies replaces the policies, and GetPolicy then returns the new show count.
            Assert.True(message.SetPolicies(new ArrayList { policy }));
            Assert.Equal(2, message.GetPolicy(CMessage.McpUser).ShowCount);
        }
    }

    public class AddInFactoryTests
    {
        private static string Existing(string name)
        {
            string file = Path.Combine(Sample.Folder("addin-" + name), name);
            // An empty file is enough, since the factory picks by extension and only needs the
            // file to exist.
            System.IO.File.WriteAllText(file, "");
            return file;
        }

        private static CDecompressionAddinInfo Info(string path, string className)
        {
            CDecompressionAddinInfo info = new CDecompressionAddinInfo();
            info.pathToDll = path;
            info.className = className;
            return info;
        }

        [Fact]
        public void PicksTheAddInByExtensionAndSkipsBadEntries()
        {
            string self = typeof(CTestAddIn).Assembly.Location;
            // The null entry, the missing DLL and the unknown class are skipped; only the last
            // entry yields an add-in.
            CDecompressionAddInFactory factory = new CDecompressionAddInFactory(new CDecompressionAddinInfo[]
            {
                null,
                Info(Path.Combine(TestEnvironment.WorkDir, "missing.dll"), typeof(CTestAddIn).FullName),
                Info(self, "Evritra.MCP.Tests.NoSuchAddIn"),
                Info(self, typeof(CTestAddIn).FullName)
            });

            // The upper-case ".TST" still selects the "tst" add-in.
            Assert.Equal(typeof(CTestAddIn).FullName, factory.GetDecompressionAddIn(Existing("message.TST")).GetType().FullName);
            Assert.Null(factory.GetDecompressionAddIn(Existing("message.zip")));
            // A missing file throws even though its extension matches.
            Assert.Throws<FileNotFoundException>(() => factory.GetDecompressionAddIn(Path.Combine(TestEnvironment.WorkDir, "missing.tst")));
        }
    }

    public class ConfigurationTests
    {
        [Fact]
        public void ReadsTheInstallersRegistryValues()
        {
            TestEnvironment.Ensure();
            CMessageCenterConfigurationData data = CMessageCenterConfiguration.Data;

            Assert.Equal(TestEnvironment.TocUrl, data.ServerRepositoryAddress);
            Assert.Equal(TestEnvironment.InstallDir, data.MessageCenterApplicationPath);
            // The default repository lies under common application data, joined with backslashes.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\MessageCenterPlus\LocalRepository", data.LocalRepositoryPath);
            Assert.True(data.AllowMarketingMessages);
            Assert.False(data.IsTestMode);
            Assert.Equal(0, data.MinHoursBetweenSync);
            Assert.Equal(7, data.MinDaysBetweenMessages);

            CDecompressionAddinInfo[] addIns = data.GetDecompressionAddInInfo();
            Assert.Single(addIns);
            Assert.Equal(Path.Combine(TestEnvironment.InstallDir, "Evritra.MCP.Stubs.CabDecompressionAddIn.dll"), addIns[0].pathToDll);
            Assert.Equal("Evritra.MCP.Stubs.CCabDecompressionAddIn", addIns[0].className);

            string cab = Path.Combine(Sample.Folder("config"), "message.cab");
            File.WriteAllText(cab, "");
            // The factory loads the CAB add-in named in the registry and picks it for a .cab file.
            Assert.NotNull(new CDecompressionAddInFactory(addIns).GetDecompressionAddIn(cab));
        }

        [Fact]
        public void WithoutAddInsTheConfigurationKeepsItsValuesCopiesAndCompares()
        {
            // A registry of its own, with the main key and no DecompressionAddIns subkey
            string script = Path.Combine(Sample.Folder("config-without-addins"), "config.cs");
            // Runs in a separate csharp process with MONO_REGISTRY_PATH set to a new folder, so
            // the configuration sees only the two values set here. The script prints the address,
            // the days and the number of add-ins.
            File.WriteAllText(script,
                "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\Message Center Plus\", \"ServerRepositoryAddress\", \"http://server.example/toc.cab\");\n" +
                "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\Message Center Plus\", \"MinimumDaysBetweenMessages\", 3);\n" +
                "var data = Evritra.MCP.Core.Configuration.CMessageCenterConfiguration.Data;\n" +
                "print(data.ServerRepositoryAddress + \" \" + data.MinDaysBetweenMessages + \" \" + data.GetDecompressionAddInInfo().Length);\n");
            string references = "";
            foreach (string dll in new[] { "Evritra.TVT.Core.dll", "Evritra.MCP.Core.DecompressionAddIn.dll", "Evritra.MCP.Core.dll" })
                references += "\"-r:" + Path.Combine(TestEnvironment.InstallDir, dll) + "\" ";
            // "0" add-ins: without a DecompressionAddIns subkey, GetDecompressionAddInInfo gives
            // an empty array rather than null.
            Assert.Equal("http://server.example/toc.cab 3 0", TestEnvironment.Run("csharp", references + "\"" + script + "\"",
                "MONO_REGISTRY_PATH=" + Path.Combine(Path.GetDirectoryName(script), "registry")).Trim());

            CMessageCenterConfigurationData bare = new CMessageCenterConfigurationData("repository", "server", "install", true, false, null, 24, 7);
            // The copy equals the original under ==, so == compares values.
            Assert.True(new CMessageCenterConfigurationData(bare) == bare);
            // A null add-in array and an empty one compare unequal.
            Assert.False(bare == new CMessageCenterConfigurationData("repository", "server", "install", true, false, new CDecompressionAddinInfo[0], 24, 7));
        }
    }

    public class MessageControlTests
    {
        [Fact]
        public void ThePagesResizeAndCloseRequestsRaiseTheControlsEvents()
        {
            // Needs an X display (DISPLAY=:99 with Xvfb) for the WebBrowser
            using (CMessageControl control = new CMessageControl())
            {
                Rectangle resized = Rectangle.Empty;
                bool closed = false;
                // The page reaches ResizeContents through window.external; the event reports the
                // size as a rectangle at the origin.
                control.ContentsResized += delegate(object sender, System.Windows.Forms.ContentsResizedEventArgs e) { resized = e.NewRectangle; };
                control.CloseRequested += delegate { closed = true; };

                // A host built on the control, like the one the control gives its page.
                CHostServices external = new CHostServices(control);
                external.ResizeContents(320, 240);
                Assert.Equal(new Rectangle(0, 0, 320, 240), resized);
                Assert.False(closed);
                external.RequestClose();
                Assert.True(closed);
            }
        }

        [Fact]
        public void APageLaunchesOnlyWhatItsMessageFolderHolds()
        {
            string folder = Sample.Folder("launch");
            // The script's exit code of 3 makes a successful run visible in Launch's result.
            File.WriteAllText(Path.Combine(folder, "done.sh"), "#!/bin/sh\nexit 3\n");
            // Makes the script executable so that Launch can run it.
            TestEnvironment.Run("chmod", "+x \"" + Path.Combine(folder, "done.sh") + "\"", null);
            CMessage message = Sample.Message("Launching");
            message.MessagePath = folder;
            using (CMessageControl control = new CMessageControl())
            {
                // Setting the message gives the control the folder that Launch resolves names
                // against.
                control.CurrentMessage = message;
                CHostServices external = new CHostServices(control);
                // A name inside the message folder runs, and its exit code 3 comes back; the
                // absolute path outside the folder gives -1.
                Assert.Equal(3, external.Launch(null, "done.sh", "", null, null, false, false, true));
                Assert.Equal(-1, external.Launch(null, "/bin/true", "", null, null, false, false, true));
            }
        }
    }
}
