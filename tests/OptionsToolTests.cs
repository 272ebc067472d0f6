/*
 * Drives the MCPConfig options form in-process and as a separate process. Open builds the form
 * through COptionsEngine's non-public OnCreateMainForm, takes it from a private field and shows
 * it. Page selects a navigation item and finds the page control it made, and Field reads private
 * controls so tests can set and click them. Changes are checked through the COptionsData the form
 * holds; the last test reads the X11 window names of a launched MCPConfig.exe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.NavForm;
using Evritra.MCP.Core.Options;
using Xunit;

namespace Evritra.MCP.Tests
{
    /// <summary>
    /// MCPConfig's pages in the navigation form as COptionsEngine builds it. Needs an X server
    /// ($DISPLAY).
    /// </summary>
    public class OptionsToolTests : IDisposable
    {
        /// <summary>
        /// Set by Open and disposed after each test; stays null if a test never opens the form.
        /// </summary>
        private NavigationForm m_form;

        public OptionsToolTests()
        {
            TestEnvironment.Ensure();
            // Removing the settings file makes COptionsEngine start from default options unless a
            // test saves some first.
            if (File.Exists(OptionsDataTests.OptionsFile)) File.Delete(OptionsDataTests.OptionsFile);
        }

        public void Dispose()
        {
            if (m_form != null) m_form.Dispose();
            // Lets Mono destroy the form's X windows.
            Application.DoEvents();
        }

        /// <summary>
        /// COptionsEngine.OnCreateMainForm, shown; the test host's command line selects page 0.
        /// </summary>
        private COptionsData Open()
        {
            COptionsEngine engine = new COptionsEngine();
            // Reflection reaches the non-public method, and Invoke passes no arguments, so the
            // method must take none.
            typeof(COptionsEngine).GetMethod("OnCreateMainForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, null);
            m_form = Field<NavigationForm>(engine, "m_optionsForm");
            m_form.Show();
            return (COptionsData)m_form.Data;
        }

        private T Page<T>(int index) where T : NavigationPage
        {
            // Selecting the item makes the form create and show that page; the search then returns
            // the first control of type T anywhere under the form.
            m_form.SelectItem(index);
            return Find<T>(m_form);
        }

        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                // Depth-first: a child is checked before its own descendants and before later
                // siblings, so the first match in Controls order wins; null when none matches.
                T found = child as T ?? Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField on the runtime type with NonPublic finds private fields declared on that
            // type, not private fields of its base classes; a missing name yields null and the
            // call throws.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void MessageTypesPageShowsTheChosenTypesAndWritesThemKeepingCriticalNews()
        {
            COptionsData saved = COptionsData.Create();
            // Every type but UsefulTips, so the page's boxes start in a mixed state that can only
            // come from the saved file.
            saved.SelectedMessageTypes = MessageTypes.AllMessages & ~MessageTypes.UsefulTips;
            saved.Save();

            COptionsData data = Open();
            CMessageTypeOptionsContent page = Page<CMessageTypeOptionsContent>(1);
            Assert.True(Field<CheckBox>(page, "m_criticalNews").Checked);
            Assert.False(Field<CheckBox>(page, "m_usefulInfo").Checked);
            Assert.True(Field<CheckBox>(page, "m_exclusiveOffers").Checked);

            Field<CheckBox>(page, "m_exclusiveOffers").Checked = false;
            // Leaving the page for item 2 copies its boxes into the options data; CriticalNews
            // stays in the expected value.
            m_form.SelectItem(2);
            Assert.Equal(MessageTypes.AllMessages & ~MessageTypes.UsefulTips & ~MessageTypes.ExclusiveOffers, data.SelectedMessageTypes);
        }

        [Fact]
        public void PrivacyPageRemoveAndAddMoveAProgramBetweenTheLists()
        {
            COptionsData data = Open();
            data.AddToRestrictedAppList("/opt/Game.exe");
            data.AddToSuggestedAppList("/opt/Player.exe");
            CPrivacyOptionsContent page = Page<CPrivacyOptionsContent>(2);
            // Rows the page's own loader would add with their shell32 icons (absent here); the
            // second row in each list is where the selection goes after a move.
            ListView restricted = Field<ListView>(page, "m_restrictedAppListBox");
            ListView suggested = Field<ListView>(page, "m_suggestedAppListBox");
            // Each row's Tag holds the full path that the data lists and assertions use.
            restricted.Items.Add(new ListViewItem("Game") { Tag = "/opt/Game.exe" });
            restricted.Items.Add(new ListViewItem("Other") { Tag = "/opt/Other.exe" });
            suggested.Items.Add(new ListViewItem("Player") { Tag = "/opt/Player.exe" });
            suggested.Items.Add(new ListViewItem("Viewer") { Tag = "/opt/Viewer.exe" });

            restricted.Items[0].Selected = true;
            // Remove moves Game from restricted to suggested and Add moves Player the other way;
            // both moves show in the data and mark the page dirty.
            Field<Button>(page, "m_removeButton").PerformClick();
            suggested.Items[0].Selected = true;
            Field<Button>(page, "m_addButton").PerformClick();

            ArrayList restrictedApps = new ArrayList(), suggestedApps = new ArrayList();
            Assert.True(data.LoadAppLists(restrictedApps, suggestedApps));
            Assert.Equal(new object[] { "/opt/Player.exe" }, restrictedApps.ToArray());
            Assert.Equal(new object[] { "/opt/Game.exe" }, suggestedApps.ToArray());
            Assert.True(page.IsDirty);
        }

        [Fact]
        public void BrowsingToASuggestedProgramMovesItAndMarksThePageChanged()
        {
            string program = Path.Combine(Sample.Folder("browse"), "Player.exe");
            // A real file at the path gives the file dialog an existing program to pick.
            File.WriteAllText(program, "MZ");
            COptionsData data = Open();
            data.AddToSuggestedAppList(program);
            CPrivacyOptionsContent page = Page<CPrivacyOptionsContent>(2);

            // Picks the program in the page's file dialog once the dialog is open
            System.Windows.Forms.Timer pick = new System.Windows.Forms.Timer { Interval = 200 };
            // The browse click opens a modal dialog and blocks, so this timer, ticking in the
            // dialog's message loop, does the picking.
            pick.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms)
                {
                    // Any open form other than the options form is taken as the dialog; the timer
                    // stops before filling it so it cannot fire again.
                    if (dialog == m_form) continue;
                    pick.Stop();
                    foreach (Control control in dialog.Controls)
                        if (control.GetType() == typeof(ComboBox) && control.Text == "") control.Text = program;
                    foreach (Control control in dialog.Controls)
                        if (control is Button && control.Text == "Open") ((Button)control).PerformClick();
                    break;
                }
            };
            pick.Start();
            Field<Button>(page, "m_browseForAppButton").PerformClick();
            pick.Dispose();

            ArrayList restrictedApps = new ArrayList(), suggestedApps = new ArrayList();
            Assert.True(data.LoadAppLists(restrictedApps, suggestedApps));
            // Picking a program that is on the suggested list moves it to the restricted list and
            // out of the suggested one.
            Assert.Equal(new object[] { program }, restrictedApps.ToArray());
            Assert.Empty(suggestedApps);
            Assert.True(page.IsDirty);
        }

        [Fact]
        public void WithoutOptionsDataThePrivacyPageIsStillShown()
        {
            Open();
            // As after Cancel on the settings read error
            m_form.Data = null;
            // Page creation then runs with null Data, which must not stop the page or the form
            // from showing.
            CPrivacyOptionsContent page = Page<CPrivacyOptionsContent>(2);
            Assert.NotNull(page);
            Assert.True(page.Visible);
            Assert.True(m_form.Visible);
        }

        [Fact]
        public void ViewAllPageListsTheLocalMessagesAndPages()
        {
            string repository = CMessageCenterConfiguration.Data.LocalRepositoryPath;
            // Starts from an empty repository so the page counts exactly the three messages stored
            // here, whatever their type.
            if (Directory.Exists(repository)) Directory.Delete(repository, true);
            foreach (string name in new string[] { "Tip", "Offer", "Notice" })
            {
                string folder = Sample.Folder("view-all-" + name);
                File.WriteAllText(Path.Combine(folder, "index.html"), "<html>" + name + "</html>");
                CMessage message = Sample.Message(name);
                message.Type = name == "Offer" ? MessageTypes.Marketing : MessageTypes.System;
                message.MessagePath = folder;
                Sample.Store(message);
            }

            Open();
            // Found without selecting an item, so this must be the page Open already shows.
            CMessagesContent page = Find<CMessagesContent>(m_form);
            Label position = Field<Label>(page, "m_curMessageLabel");
            // The position label is right only after queued events are processed, so events are
            // pumped for at most 100 rounds of 100 ms, about ten seconds, before the assertion
            // decides.
            for (int i = 0; i < 100 && position.Text != "1 of 3"; i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.Equal("1 of 3", position.Text);
            Field<Button>(page, "m_forwardButton").PerformClick();
            Field<Button>(page, "m_forwardButton").PerformClick();
            Assert.Equal("3 of 3", position.Text);
            Assert.False(Field<Button>(page, "m_forwardButton").Enabled);
            Assert.True(Field<Button>(page, "m_backButton").Enabled);
        }

        [Fact]
        public void OkWritesTheShownPageRaisesSaveAndClosesUnlessCancelled()
        {
            Open();
            CMessageTypeOptionsContent page = Page<CMessageTypeOptionsContent>(1);
            Field<CheckBox>(page, "m_usefulInfo").Checked = false;
            bool cancel = true;
            // The handler reads cancel when the event fires, so one subscription serves both
            // clicks: the first is cancelled, the second is not.
            m_form.Save += delegate (object sender, System.ComponentModel.CancelEventArgs e) { e.Cancel = cancel; };

            // OK writes the shown page into the data and raises Save; only an uncancelled Save
            // lets the form close.
            m_form.OK.PerformClick();
            Assert.True(m_form.Visible);
            // COptionsEngine's Save handler has written the user's settings file.
            Assert.Equal(MessageTypes.AllMessages & ~MessageTypes.UsefulTips, COptionsData.Create().SelectedMessageTypes);

            cancel = false;
            m_form.OK.PerformClick();
            Assert.False(m_form.Visible);
        }

        [Fact]
        public void PageSwitchOnTheCommandLineOpensThatPage()
        {
            // Localised descriptions of the privacy and message-type pages, which are the texts
            // looked for among the window names.
            string privacy = CProgram.LocalStrings["IDS_CHANGE_PRIVACY_SETTINGS_DESC"];
            string types = CProgram.LocalStrings["IDS_CHOOSE_MSG_TYPES_DESC"];
            // Runs MCPConfig.exe under mono from the install folder, quoted so a path with spaces
            // stays one argument, asking for the advanced page.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.InstallDir, "MCPConfig.exe") + "\" /page=advanced");
            psi.UseShellExecute = false;
            using (Process tool = Process.Start(psi))
            {
                try
                {
                    List<string> names = new List<string>();
                    // Polls window names up to 200 times, 100 ms apart, about twenty seconds,
                    // until the privacy text appears.
                    for (int i = 0; i < 200 && !names.Contains(privacy); i++)
                    {
                        Thread.Sleep(100);
                        names = X11.WindowNames();
                    }
                    // Only the selected page is created, so only its texts are on the screen.
                    Assert.Contains(privacy, names);
                    Assert.DoesNotContain(types, names);
                }
                finally
                {
                    // The tool is killed whatever the assertions did, and waited for so it does
                    // not outlive the test.
                    tool.Kill();
                    tool.WaitForExit();
                }
            }
        }

        /// <summary>
        /// The names of all windows on $DISPLAY (Mono names each control's X window by its text).
        /// </summary>
        private static class X11
        {
            [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
            [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
            [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
            [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);

            public static List<string> WindowNames()
            {
                List<string> names = new List<string>();
                // A null name opens the display named by $DISPLAY; the walk starts at its root
                // window and the connection closes once the names are copied into the list.
                IntPtr display = XOpenDisplay(null);
                Collect(display, XDefaultRootWindow(display), names);
                XCloseDisplay(display);
                return names;
            }

            private static void Collect(IntPtr display, IntPtr window, List<string> names)
            {
                IntPtr name, root, parent, children;
                int count;
                // XFetchName returns nonzero when the window has a name; unnamed windows add
                // nothing, and the string is copied before XFree releases Xlib's buffer.
                if (XFetchName(display, window, out name) != 0 && name != IntPtr.Zero)
                {
                    names.Add(Marshal.PtrToStringAnsi(name));
                    XFree(name);
                }
                // XQueryTree gives the children as an array of pointer-sized window IDs, each read
                // and walked in turn before the array is freed.
                if (XQueryTree(display, window, out root, out parent, out children, out count) != 0 && children != IntPtr.Zero)
                {
                    for (int i = 0; i < count; i++) Collect(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), names);
                    XFree(children);
                }
            }
        }
    }
}
