/*
 * Drives Form1 through its own buttons and reads back its log text box, list view and result.log.
 * Each test runs in a fresh temporary folder that is made the process's current directory before
 * Form1 is created. Click raises a button's click event, then pumps messages until a done
 * condition holds, so work the form finishes later still runs on the test thread. Dispose restores
 * the current directory, which the whole process shares.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FirmwareUpdateUtility;
using Xunit;

namespace FWUpdate.Tests
{
    /// <summary>
    /// Runs Form1 as Program does, in a scratch working folder holding the shipped setting.ini
    /// and the dock stand-ins from stubs/, and drives it through its own buttons.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Saved so Dispose can restore the process-wide current directory.
        /// </summary>
        private readonly string startFolder = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fwupdate-" + Guid.NewGuid().ToString("N"));
        private Form1 form;

        public Form1Tests()
        {
            var built = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(built, "setting.ini"), Path.Combine(folder, "setting.ini"));
            foreach (var stub in Directory.GetFiles(Path.Combine(built, "stubs")))
            {
                File.Copy(stub, Path.Combine(folder, Path.GetFileName(stub)));
            }
            Environment.CurrentDirectory = folder;
            // Lets continuations the form posts to its UI context run on this thread while Click
            // pumps messages.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Start();
        }

        private void Start()
        {
            // Disposes any earlier form first, so calling Start mid-test gives a new Form1 built
            // from the folder's current state.
            form?.Dispose();
            form = new Form1();
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            Environment.CurrentDirectory = startFolder;
            Directory.Delete(folder, true);
        }

        private string Log => Find<RichTextBox>("richTextBox1").Text;

        private ListViewItem[] Rows => Find<ListView>("listView1").Items.Cast<ListViewItem>().ToArray();

        /// <summary>
        /// The true argument searches nested controls too; Single throws when the name matches no
        /// control or several.
        /// </summary>
        private T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        private void SetDock(string version)
        {
            var state = Path.Combine(folder, "dock-version.txt");
            if (version == null) File.Delete(state); else File.WriteAllText(state, version + "\n");
        }

        private void Click(string button, Func<bool> done)
        {
            // PerformClick raises the click on this thread; the loop then pumps and sleeps 10 ms
            // at a time, failing with the log after 30 seconds.
            Find<Button>(button).PerformClick();
            var deadline = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < deadline, button + " did not finish: " + Log);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Checking counts as finished once checkButton is enabled again.
        /// </summary>
        private void Check() => Click("checkButton", () => Find<Button>("checkButton").Enabled);

        /// <summary>
        /// Both the success and the failure lines begin with this text, so either ends the wait.
        /// </summary>
        private void Update() => Click("updateButton", () => Log.Contains("Thunderbolt Firmware was updated"));

        [Fact]
        public void StartsWithTitleFromSettingsAndUpdateDisabled()
        {
            Assert.Equal("Thunderbolt Dock Firmware Update Utility", form.Text);
            Assert.True(Find<Button>("checkButton").Enabled);
            Assert.False(Find<Button>("updateButton").Enabled);
            Assert.Contains("Please make sure the dock has been inserted!", Log);
            Assert.NotNull(Find<PictureBox>("pictureBox1").Image);
        }

        [Fact]
        public void CheckWithDockListsItsVersionAndEnablesUpdate()
        {
            SetDock("45.00");
            Check();
            var row = Assert.Single(Rows);
            Assert.Equal(new[] { "TBT", "45.00" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Contains("TBT FW Version = 45.00 [Force upgrade to 46.00]", Log);
            // The test expects result.log to record the target version, then the dock's version,
            // joined by a dash.
            Assert.Contains("46.00-45.00|", File.ReadAllText(Path.Combine(folder, "result.log")));
            Assert.True(Find<Button>("updateButton").Enabled);
        }

        [Fact]
        public void CheckWithoutDockReportsVersionError()
        {
            SetDock(null);
            Check();
            Assert.Contains("Thunderbolt get version error !", Log);
            Assert.Empty(Rows);
            Assert.False(Find<Button>("updateButton").Enabled);
        }

        [Fact]
        public void UpdateFlashesTheImageAndTheNextCheckReadsIt()
        {
            SetDock("45.00");
            Check();
            Update();
            Assert.Contains("Thunderbolt Firmware was updated successfully.", Log);
            Assert.Equal("46.00", Assert.Single(Rows).SubItems[1].Text);

            // After a successful update both buttons stay locked; the dock is read again by a
            // new start of the utility.
            Start();
            Check();
            Assert.Equal("46.00", Assert.Single(Rows).SubItems[1].Text);
        }

        [Fact]
        public void UpdateWithDockDetachedFailsAndEnablesCheckAgain()
        {
            SetDock("45.00");
            Check();
            // The dock is removed after a successful check, so the update starts with the button
            // enabled and no dock present.
            SetDock(null);
            Update();
            Assert.Contains("Thunderbolt Firmware was updated Fail", Log);
            Assert.Empty(Rows);
            Assert.True(Find<Button>("checkButton").Enabled);
            Assert.False(Find<Button>("updateButton").Enabled);
        }
    }
}
