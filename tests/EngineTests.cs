/*
 * Checks how CMessageEngine picks, orders and records messages in the local repository. Each test
 * starts from an empty repository and stores sample messages through Sample.Store. It then reads
 * them back through new engines, so results come from what was saved rather than from one engine's
 * state.
 */
using System;
using System.Collections;
using System.IO;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Engine;
using Evritra.MCP.Core.Message;
using Xunit;

namespace Evritra.MCP.Tests
{
    public class EngineTests
    {
        public EngineTests()
        {
            TestEnvironment.Ensure();
            // Deleting the configured local repository gives every test an empty message store, so
            // counts such as 5 below see only the messages that test stores.
            string repository = CMessageCenterConfiguration.Data.LocalRepositoryPath;
            if (Directory.Exists(repository)) Directory.Delete(repository, true);
        }

        private static CMessage Message(string name, MessageTypes type, byte priority)
        {
            // Each message gets its own source folder, named after it and holding an index.html,
            // and MessagePath points at that folder.
            string folder = Sample.Folder("source-" + name);
            File.WriteAllText(Path.Combine(folder, "index.html"), "<html>" + name + "</html>");
            CMessage message = Sample.Message(name);
            message.Type = type;
            message.Priority = priority;
            message.MessagePath = folder;
            return message;
        }

        [Fact]
        public void GetMessagesKeepsTheAskedTypesHighestPriorityAndLeastRecentlyShownFirst()
        {
            CMessage shown = Message("Shown", MessageTypes.System, 5);
            CMessagePolicy policy = shown.GetPolicy(CMessage.McpUser);
            policy.LastShown = DateTime.Now.AddDays(-30);
            shown.AddPolicy(policy);
            Sample.Store(Message("Low", MessageTypes.System, 1), shown, Message("Fresh", MessageTypes.System, 5),
                Message("Offer", MessageTypes.Marketing, 9), Message("Reboot", MessageTypes.RebootRequired, 9));

            CMessageEngine engine = new CMessageEngine();
            // The UsefulTips query returns the three System messages but neither Marketing nor
            // RebootRequired. Priority 5 comes before 1, and of the two at 5 the never-shown Fresh
            // comes before Shown, last shown 30 days ago.
            Assert.Equal("Fresh Shown Low", Sample.Names(engine.GetMessages(MessageTypes.UsefulTips)));
            Assert.Equal("Reboot", Sample.Names(engine.GetMessages(MessageTypes.RebootRequired)));
            Assert.Equal(5, engine.GetMessages(MessageTypes.AllMessages).Count);
        }

        [Fact]
        public void SaveMessagesRecordsTheShowAndRecycleEndsIt()
        {
            CMessage recycled = Message("Recycled", MessageTypes.System, 1);
            recycled.Recycle = true;
            Sample.Store(Message("Kept", MessageTypes.System, 1), recycled);

            CMessageEngine engine = new CMessageEngine();
            DateTime before = DateTime.Now;
            Assert.True(engine.SaveMessages(engine.GetMessages(MessageTypes.System)));

            // SearchOptions.Alive still returns the recycled message, which the plain query at the
            // end leaves out once its show is saved with DoNotShowAgain set.
            ArrayList alive = new CMessageEngine().GetMessages(MessageTypes.System, SearchOptions.Alive);
            Assert.Equal(2, alive.Count);
            foreach (CMessage message in alive)
            {
                CMessagePolicy policy = message.GetPolicy(CMessage.McpUser);
                Assert.Equal(1, policy.ShowCount);
                Assert.True(policy.LastShown >= before);
                Assert.Equal(message.Name == "Recycled", policy.DoNotShowAgain);
            }
            Assert.Equal("Kept", Sample.Names(new CMessageEngine().GetMessages(MessageTypes.System)));
        }
    }
}
