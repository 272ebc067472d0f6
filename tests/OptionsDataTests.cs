/*
 * Checks COptionsData against the per-user Options.xml under the application data folder. It
 * covers defaults when the file is missing, a round trip through Save and Create, an exception on
 * malformed XML, and the case handling of the program lists. The constructor deletes the file, so
 * each test starts without it.
 */
using System;
using System.Collections;
using System.IO;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Xunit;

namespace Evritra.MCP.Tests
{
    public class OptionsDataTests
    {
        /// <summary>
        /// Must match the file COptionsData reads and writes; OptionsToolTests also deletes it
        /// through this field.
        /// </summary>
        public static readonly string OptionsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra/MessageCenterPlus/Options.xml");

        public OptionsDataTests()
        {
            if (File.Exists(OptionsFile)) File.Delete(OptionsFile);
        }

        [Fact]
        public void NoFileGivesDefaultsAndSavedSettingsReadBack()
        {
            COptionsData data = COptionsData.Create();
            Assert.Equal(MessageTypes.AllMessages, data.SelectedMessageTypes);
            Assert.Null(data.MessageLastShown);
            Assert.False(data.UserCheckedDoNotShowAgain);

            DateTime shown = new DateTime(2026, 12, 1, 10, 30, 0);
            data.SelectedMessageTypes = MessageTypes.CriticalNews;
            data.MessageLastShown = shown;
            data.UserCheckedDoNotShowAgain = true;
            data.AddToSuggestedAppList("/opt/Show.exe");
            data.AddToRestrictedAppList("/opt/Play.exe");
            Assert.True(data.Save());

            COptionsData read = COptionsData.Create();
            ArrayList restricted = new ArrayList(), suggested = new ArrayList();
            // LoadAppLists fills both lists from the file that Create just read, restricted into
            // the first argument and suggested into the second.
            Assert.True(read.LoadAppLists(restricted, suggested));
            Assert.Equal(MessageTypes.CriticalNews, read.SelectedMessageTypes);
            Assert.Equal(shown, read.MessageLastShown);
            Assert.True(read.UserCheckedDoNotShowAgain);
            Assert.Equal(new object[] { "/opt/Play.exe" }, restricted.ToArray());
            Assert.Equal(new object[] { "/opt/Show.exe" }, suggested.ToArray());
        }

        [Fact]
        public void UnreadableFileThrows()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(OptionsFile));
            // An Options element cut off after an opening tag, so parsing fails inside Create
            // instead of falling back to defaults.
            File.WriteAllText(OptionsFile, "<Options><SelectedMessageTypes>");
            Assert.ThrowsAny<Exception>(() => COptionsData.Create());
        }

        [Fact]
        public void ProgramListsIgnoreCaseAndTheRestrictedListComesOutAsPrivacyCheckMatchesIt()
        {
            COptionsData data = COptionsData.Create();
            data.AddToRestrictedAppList("/opt/Show/Show.exe");
            // The same path in another case adds no second entry; the list then hands out the
            // single upper-case spelling.
            data.AddToRestrictedAppList("/OPT/SHOW/SHOW.EXE");
            data.AddToSuggestedAppList("/opt/Play.exe");
            // Lookup and removal both match paths regardless of case.
            Assert.True(data.ExistsInSuggestedAppList("/OPT/play.EXE"));
            data.RemoveFromSuggestedAppList("/OPT/PLAY.EXE");
            Assert.False(data.ExistsInSuggestedAppList("/opt/Play.exe"));

            ArrayList handedOn = new ArrayList();
            Assert.True(data.LoadRestrictedAppList(handedOn));
            Assert.Equal(new object[] { "/OPT/SHOW/SHOW.EXE" }, handedOn.ToArray());
        }
    }
}
