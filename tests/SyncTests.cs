/*
 * Runs the message engine's sync against a locally served, signed repository and checks what ends
 * up in the local repository. Through the constructor, each test starts with no local data, a
 * fresh copy of the sources and a server folder built from that copy. A test may then alter the
 * sources or the built files before serving them. Stored reads the local repository back. Names
 * turns the result into a sorted, space-joined string, so load order does not matter.
 */
using System;
using System.Collections;
using System.IO;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Engine;
using Evritra.MCP.Core.FileDownload;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageRepository;
using Xunit;

namespace Evritra.MCP.Tests
{
    public class SyncTests
    {
        private readonly string m_source = Path.Combine(TestEnvironment.WorkDir, "sync-source");
        private readonly string m_server = Path.Combine(TestEnvironment.WorkDir, "sync-server");

        public SyncTests()
        {
            TestEnvironment.Ensure();
            // Start from nothing: no local repository, no record of an earlier sync.
            string data = Path.GetDirectoryName(CMessageCenterConfiguration.Data.LocalRepositoryPath);
            if (Directory.Exists(data)) Directory.Delete(data, true);
            if (Directory.Exists(m_source)) Directory.Delete(m_source, true);
            TestEnvironment.CopyTree(TestEnvironment.ContentDir, m_source);
            TestEnvironment.BuildRepository(m_source, m_server);
        }

        private static ArrayList Stored()
        {
            bool loaded = true;
            return new CMessageRepositoryLocal().Load(null, ref loaded);
        }

        private static string Names(ArrayList messages)
        {
            ArrayList names = new ArrayList();
            foreach (CMessage message in messages) names.Add(message.Name);
            names.Sort();
            return string.Join(" ", (string[])names.ToArray(typeof(string)));
        }

        [Fact]
        public void TheLastModifiedDateCanBeAskedAgainAndAgain()
        {
            using (TestEnvironment.Serve(m_server))
            {
                CFileDownloadHttp http = new CFileDownloadHttp("test");
                // The same object is asked three times, so one request must not leave it unable to
                // make the next.
                for (int i = 0; i < 3; i++)
                    Assert.NotNull(http.DateLastModified(new Uri(TestEnvironment.TocUrl)));
            }
        }

        [Fact]
        public void SyncStoresWhatTheDownloadFilterPassesAndA304KeepsIt()
        {
            using (TestEnvironment.Serve(m_server))
            {
                Assert.True(new CMessageEngine().Sync());
                ArrayList stored = Stored();
                Assert.Equal("SecurityNotice Welcome", Names(stored));
                foreach (CMessage message in stored)
                    Assert.True(File.Exists(Path.Combine(message.MessagePath, "index.html")));

                CMessageRepositoryServer server = new CMessageRepositoryServer();
                bool force = false;
                // After a sync, a fresh server repository asked without force gets null and
                // NotDownloaded, because the unchanged TOC is not fetched again.
                Assert.Null(server.Load(new Uri(TestEnvironment.TocUrl), ref force));
                Assert.Equal(TocDownloadStatusValues.NotDownloaded, server.TocDownloadStatus);
                server.Close(false);

                Assert.True(new CMessageEngine().Sync());
                // The second sync keeps both messages even though nothing new was downloaded.
                Assert.Equal("SecurityNotice Welcome", Names(Stored()));
            }
        }

        [Fact]
        public void ADamagedLocalRepositoryIsFilledAgainThoughTheTocIsUnchanged()
        {
            using (TestEnvironment.Serve(m_server))
            {
                Assert.True(new CMessageEngine().Sync());
                string data = Path.GetDirectoryName(CMessageCenterConfiguration.Data.LocalRepositoryPath);
                // The store may sit anywhere under the data folder. One appended byte is enough to
                // damage it.
                string store = Directory.GetFiles(data, "LocalRepository.bin", SearchOption.AllDirectories)[0];
                File.AppendAllText(store, "x");

                Assert.True(new CMessageEngine().Sync());
            }
            // Checked after the server has stopped, so both messages must come from the repaired
            // local store.
            Assert.Equal("SecurityNotice Welcome", Names(Stored()));
        }

        [Fact]
        public void AMessageTheTocRetiresByAnExpiredEntryIsRemovedWithItsFiles()
        {
            using (TestEnvironment.Serve(m_server))
            {
                Assert.True(new CMessageEngine().Sync());
            }

            string toc = File.ReadAllText(Path.Combine(m_source, "toc.xml"));
            // The first closing Msg tag after Welcome's Name ends that entry, so the past Expires
            // date lands inside Welcome's entry only.
            int end = toc.IndexOf("</Msg>", toc.IndexOf("<Name>Welcome"));
            toc = toc.Insert(end, "  <Expires>2020-12-31T00:00:00</Expires>\n  ");
            File.WriteAllText(Path.Combine(m_source, "toc.xml"), toc);
            TestEnvironment.BuildRepository(m_source, m_server);
            // A newer file than the one synced, as the server's Last-Modified counts whole seconds
            File.SetLastWriteTimeUtc(Path.Combine(m_server, "toc.cab"), DateTime.UtcNow.AddMinutes(1));

            using (TestEnvironment.Serve(m_server))
            {
                Assert.True(new CMessageEngine().Sync());
            }
            ArrayList stored = Stored();
            Assert.Equal("SecurityNotice", Names(stored));
            // A single folder left under Messages shows that Welcome's files went along with its
            // entry.
            Assert.Single(Directory.GetDirectories(Path.Combine(CMessageCenterConfiguration.Data.LocalRepositoryPath, "Messages")));
        }

        [Fact]
        public void AnUnsignedMessageIsRefusedAndLeavesNoTrace()
        {
            // Overwrites the built Welcome.cab with an unsigned cabinet holding just index.html,
            // while SecurityNotice stays signed.
            TestEnvironment.Run("gcab", "-c -n \"" + Path.Combine(m_server, "Welcome.cab") + "\" \"" + Path.Combine(m_source, "Welcome", "index.html") + "\"", null);

            using (TestEnvironment.Serve(m_server))
            {
                // The sync as a whole still succeeds; only the bad message is dropped.
                Assert.True(new CMessageEngine().Sync());
            }
            Assert.Equal("SecurityNotice", Names(Stored()));
            string data = Path.GetDirectoryName(CMessageCenterConfiguration.Data.LocalRepositoryPath);
            // No file or folder whose name starts with Welcome may remain anywhere under the data
            // folder.
            Assert.Empty(Directory.GetFiles(data, "Welcome*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetDirectories(data, "Welcome*", SearchOption.AllDirectories));
        }
    }
}
