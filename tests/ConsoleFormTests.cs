/*
 * Runs Form1 and Config as the program joins them, reaching private fields and handlers through
 * reflection. Each test gets a fresh temporary working directory, so Settings.cfg starts absent
 * and the tests read it back through XPath. EditConfiguration drives the dialog from a timer while
 * the invoked Config handler is running. The keypad test links ConsoleDevice to Form1's channel,
 * waits for the returned screen text and checks pixel brightness on the display.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CALLARIO;
using Console;
using Stubs;
using Xunit;

namespace Tests
{
    // Form1 and Config as the program joins them; they need a display (xvfb-run) and
    // MONO_IOMAP=all for Form1's .\Settings.cfg.
    public class ConsoleFormTests : IDisposable
    {
        /// <summary>
        /// Flags for the private instance members reached by Field and the reflection calls.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly string old_dir = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random directory.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConsoleFormTests()
        {
            Directory.CreateDirectory(dir);
            // The current directory is process-wide; Dispose restores it before deleting the
            // directory and its Settings.cfg.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old_dir;
            Directory.Delete(dir, true);
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField returns null for an unknown name, so a misspelt field fails here with a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        /// <summary>
        /// Reads Settings.cfg from the current directory and returns the text of the node at the
        /// given XPath.
        /// </summary>
        private static string Saved(string node)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load("Settings.cfg");
            return xml.SelectSingleNode(node).InnerText;
        }

        // Clicks Конфигурация; once the dialog shows, edits it and closes it with the given button.
        private static void EditConfiguration(Form1 form, Action<Config> edit, string button)
        {
            // Ticks run on the UI thread's message loop, so they can reach the dialog while the
            // handler invoked below is still showing it.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        Config dialog = open as Config;
                        if (dialog != null && dialog.Visible)
                        {
                            // Stopped before editing, so a later tick cannot edit or click a
                            // second time.
                            timer.Stop();
                            edit(dialog);
                            Field<Button>(dialog, button).PerformClick();
                            return;
                        }
                    }
                };
                timer.Start();
                typeof(Form1).GetMethod("buttonConfig_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
            }
        }

        /// <summary>
        /// Values chosen at the limits: the last channel item, the third retranslation type, and
        /// ushort.MaxValue in the eighth address slot.
        /// </summary>
        private static void EditAddressAndChannel(Config dialog)
        {
            Field<NumericUpDown>(dialog, "numericRemoteAddress").Value = 42;
            Field<ComboBox>(dialog, "comboBoxChannel").SelectedIndex = 4;
            Field<ComboBox>(dialog, "comboBoxRetransType").SelectedIndex = 2;
            Field<NumericUpDown[]>(dialog, "numericRetrAddress")[7].Value = 65535;
        }

        [Fact]
        public void FirstStartWritesTheDefaultsAndALaterStartReadsThemBack()
        {
            // With no Settings.cfg present, constructing Form1 writes the defaults checked below.
            using (new Form1()) { }
            Assert.Equal("COM1", Saved("/Config/ConnectionSettings/Port"));
            Assert.Equal("19200", Saved("/Config/ConnectionSettings/Baudrate"));
            Assert.Equal("8", Saved("/Config/NetWorkSetting/RetransAddresses/RetransAddress8"));
            Assert.Equal("Windows-1251", Saved("/Config/InterfaceSetting/ScreenEncoding"));

            XmlDocument xml = new XmlDocument();
            xml.Load("Settings.cfg");
            // Two values are changed in the file, and port_name is left alone, to show that the
            // second Form1 reads saved values and keeps the untouched ones.
            xml.SelectSingleNode("/Config/NetWorkSetting/RemoteAddr").InnerText = "77";
            xml.SelectSingleNode("/Config/InterfaceSetting/DisplayXsize").InnerText = "20";
            xml.Save("Settings.cfg");
            using (Form1 form = new Form1())
            {
                ConfigStruct configuration = Field<ConfigStruct>(form, "configuration");
                Assert.Equal(77, configuration.remote_address);
                Assert.Equal(20, configuration.x_symb_cnt);
                Assert.Equal("COM1", configuration.port_name);
            }
        }

        [Fact]
        public void ConfigWritesItsValuesOnOkAndForm1SavesThem()
        {
            using (Form1 form = new Form1())
            {
                EditConfiguration(form, EditAddressAndChannel, "buttonOK");
                ConfigStruct configuration = Field<ConfigStruct>(form, "configuration");
                Assert.Equal(42, configuration.remote_address);
                Assert.Equal(4, configuration.channel);
                Assert.Equal(2, configuration.type_retrans);
                Assert.Equal(65535, configuration.retr_address[7]);
                Assert.Equal("COM1", configuration.port_name);
            }
            // Checked after the form is disposed, against the file as Form1 left it.
            Assert.Equal("42", Saved("/Config/NetWorkSetting/RemoteAddr"));
            Assert.Equal("4", Saved("/Config/NetWorkSetting/ChannelNum"));
            Assert.Equal("65535", Saved("/Config/NetWorkSetting/RetransAddresses/RetransAddress8"));
        }

        [Fact]
        public void ConfigCancelledWritesNothing()
        {
            using (Form1 form = new Form1())
            {
                EditConfiguration(form, EditAddressAndChannel, "buttonCancel");
                ConfigStruct configuration = Field<ConfigStruct>(form, "configuration");
                // The edited values would be 42, 4 and 65535. The defaults 0, 0 and 8 remaining
                // proves nothing was written.
                Assert.Equal(0, configuration.remote_address);
                Assert.Equal(0, configuration.channel);
                Assert.Equal(8, configuration.retr_address[7]);
            }
            Assert.Equal("0", Saved("/Config/NetWorkSetting/RemoteAddr"));
        }

        [Fact]
        public void SpravkaHandsTheShippedHelpFileToTheViewer()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleHelp.chm"), "ConsoleHelp.chm");
            string viewer = Path.Combine(dir, "viewer.sh");
            string handed = Path.Combine(dir, "handed.txt");
            // The script writes its first argument to a temporary file and then renames it, so the
            // polling below never reads a half-written file.
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$1\" > " + handed + ".tmp && mv " + handed + ".tmp " + handed + "\n");
            Process.Start("chmod", "+x " + viewer).WaitForExit();
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);

            using (Form1 form = new Form1())
            {
                typeof(Form1).GetMethod("buttonContent_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            // Polls for up to 100 × 50 ms = 5 s.
            for (int i = 0; i < 100 && !File.Exists(handed); i++)
                Thread.Sleep(50);

            // Opens the path the viewer was given and checks that its first four bytes are the
            // header of the copied help file.
            byte[] help = File.ReadAllBytes(File.ReadAllText(handed).Trim());
            Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(help, 0, 4));
        }

        [Fact]
        public void KeypadClicksReachTheDeviceAndItsScreenShowsWithTheCursorInverted()
        {
            using (Form1 form = new Form1())
            {
                IntPtr handle = form.Handle; // the screens come back through BeginInvoke
                // Address 10 matches the agent address used in examples/ConsoleExample.
                ConsoleDevice device = new ConsoleDevice((Address)(ushort)10);
                ExternalConsoleTask task = Field<ExternalConsoleTask>(form, "TinExternalConsoleTask");
                ComChannel channel = Field<ComChannel>(form, "TinComChannel");
                Assert.True(device.Attach(channel));
                Assert.True(task.Start());
                // Keys 1, 2, dot and 5 are written at cursor positions 0 to 3, so the device
                // screen starts "12.5" followed by a space at the cursor, index 4.
                foreach (string click in new string[] { "button1_Click", "button2_Click", "buttonDot_Click", "button5_Click" })
                    typeof(Form1).GetMethod(click, Private).Invoke(form, new object[] { null, EventArgs.Empty });
                // Waits up to 200 × 50 ms = 10 s; DoEvents lets the posted refreshes update
                // text_img.
                for (int i = 0; i < 200 && !Field<string>(form, "text_img").StartsWith("12.5 "); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                // Stopped and detached before the assertion, so a failure does not leave the
                // exchange running.
                task.Stop();
                device.Detach(channel);
                Assert.StartsWith("12.5 ", Field<string>(form, "text_img"));

                // in the phase that shows the highlight, the cell after "12.5" (fifth of 16 in the
                // first row) is dark and a blank cell further on is white
                typeof(Form1).GetField("flash_phase", Private).SetValue(form, true);
                // With 16 cells per row, the cursor cell (index 4) spans widths 8/32 to 10/32, so
                // 9/32 is its centre. 21/32 falls in cell 10, a blank. Height/4 is the middle of
                // the first of two rows.
                PictureBox display = Field<PictureBox>(form, "pictureBox1");
                using (Bitmap image = new Bitmap(display.Width, display.Height))
                {
                    display.DrawToBitmap(image, new Rectangle(Point.Empty, display.Size));
                    Assert.True(image.GetPixel(display.Width * 9 / 32, display.Height / 4).GetBrightness() < 0.5f);
                    Assert.True(image.GetPixel(display.Width * 21 / 32, display.Height / 4).GetBrightness() > 0.5f);
                }
            }
        }
    }
}
