/*
 * Drives a shown RasForm through its controls and checks the effects at a real serial link, with
 * the test holding the other end. Each test builds a fresh form and opens the device end with a
 * two-second read timeout, and Dispose closes both. Controls are looked up by name in the form's
 * top-level Controls collection. The form's private serial port is reached by reflection, so tests
 * can check its state and raise its data event. Buttons are pressed with PerformClick, so the
 * form's handlers run on the test thread before the next assert.
 */
namespace RAS.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    // Runs through stubs/serial-device.sh: RAS opens /dev/ttyUSB0, the test is the device at its other end.
    public class RasFormTests : IDisposable
    {
        /// <summary>
        /// The form's side of the link; tests expect this name in the port list and select it by
        /// name.
        /// </summary>
        private const string Port = "/dev/ttyUSB0";
        private readonly RasForm form = new RasForm();
        /// <summary>
        /// The other end of the link, named by an environment variable and opened in the
        /// constructor.
        /// </summary>
        private readonly SerialPort device = new SerialPort(Environment.GetEnvironmentVariable("RAS_DEVICE_END"));

        public RasFormTests()
        {
            this.form.Show();
            // Blocking reads in the write test fail after two seconds instead of hanging if the
            // form sends too little.
            this.device.ReadTimeout = 2000;
            this.device.Open();
        }

        public void Dispose()
        {
            this.form.Dispose();
            this.device.Close();
        }

        /// <summary>
        /// A missing or nested control makes the lookup return null, and the cast passes that null
        /// on to fail at first use.
        /// </summary>
        private T Get<T>(string name) where T : Control
        {
            return (T)this.form.Controls[name];
        }

        /// <summary>
        /// Index 0 holds the port state, 1 the last action's message, 2 the clock.
        /// </summary>
        private string Status(int index)
        {
            return this.Get<StatusStrip>("statusStrip1").Items[index].Text;
        }

        private SerialPort FormPort
        {
            // Reads the private field on each access, so it sees whatever SerialPort instance the
            // form holds at that moment.
            get { return (SerialPort)typeof(RasForm).GetField("serialPort1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form); }
        }

        /// <summary>
        /// Selects the device port and the fastest listed speed, then clicks the open/close button
        /// while the port is still closed.
        /// </summary>
        private void OpenAt115200()
        {
            this.Get<ComboBox>("comboBox1").SelectedItem = Port;
            this.Get<ComboBox>("comboBox2").SelectedItem = "115200";
            this.Get<Button>("button1").PerformClick();
        }

        // Mono's SerialPort never raises DataReceived itself: do the framework's part, on a worker thread as it does, once the bytes have arrived.
        private void DeviceSends(string text)
        {
            this.device.Write(text);
            // Polls every 10 ms, up to 200 times (about two seconds), until all the bytes are in
            // the form's input buffer; for "ping" that is 4 bytes.
            for (int wait = 0; this.FormPort.BytesToRead < text.Length && wait < 200; ++wait)
                Thread.Sleep(10);
            // The event-args constructor is not public, so it is invoked by reflection with
            // SerialData.Chars.
            var args = typeof(SerialDataReceivedEventArgs).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke(new object[] { SerialData.Chars });
            // Raising the event from a new thread lets the test check that the form moves its text
            // update back to the UI thread.
            var raise = new Thread(() => typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null).Invoke(this.FormPort, new[] { args }));
            raise.Start();
            raise.Join();
            // Pumps messages so updates posted to the UI thread are applied before the caller
            // asserts.
            Application.DoEvents();
        }

        [Fact]
        public void StartShowsPortsSpeedsAndATickingStatus()
        {
            Assert.Equal("RIS Tools V1.0", this.form.Text);
            Assert.NotNull(this.Get<PictureBox>("pictureBox1").Image);
            var ports = this.Get<ComboBox>("comboBox1");
            Assert.Contains(Port, ports.Items.Cast<string>());
            Assert.Equal(0, ports.SelectedIndex);
            var speeds = this.Get<ComboBox>("comboBox2");
            Assert.Equal(new[] { "9600", "19200", "38400", "115200" }, speeds.Items.Cast<string>());
            Assert.Equal("9600", speeds.SelectedItem);
            Assert.Equal("Close", this.Status(0));
            Assert.Equal("status ready!", this.Status(1));
            string time = this.Status(2);
            // Throws, failing the test, unless the clock text has exactly this format.
            DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Pumps messages for up to three seconds so the form's timer can fire and change the
            // clock.
            for (var until = DateTime.Now.AddSeconds(3); this.Status(2) == time && DateTime.Now < until;)
                Application.DoEvents();
            Assert.NotEqual(time, this.Status(2));
        }

        [Fact]
        public void OpenOpensTheChosenPortAtTheChosenSpeedAndCloseClosesIt()
        {
            this.OpenAt115200();
            Assert.True(this.FormPort.IsOpen);
            Assert.Equal(Port, this.FormPort.PortName);
            Assert.Equal(115200, this.FormPort.BaudRate);
            Assert.Equal(Port + " : Open!", this.Status(0));
            Assert.Equal("Close", this.Get<Button>("button1").Text);
            Assert.True(this.Get<Button>("button3").Enabled);

            this.Get<Button>("button1").PerformClick();
            Assert.False(this.FormPort.IsOpen);
            Assert.Equal(Port + " : Close!", this.Status(0));
            Assert.Equal("Open", this.Get<Button>("button1").Text);
            Assert.False(this.Get<Button>("button3").Enabled);

            // A port that has gone since start, and a typed speed that is not in the list, both fail to open.
            this.Get<ComboBox>("comboBox1").Items.Add("/dev/ttyUSB9");
            this.Get<ComboBox>("comboBox1").SelectedItem = "/dev/ttyUSB9";
            this.Get<Button>("button1").PerformClick();
            this.Get<ComboBox>("comboBox1").SelectedItem = Port;
            // Clearing the selection lets the typed text stand as the chosen speed.
            this.Get<ComboBox>("comboBox2").SelectedIndex = -1;
            this.Get<ComboBox>("comboBox2").Text = "57600";
            this.Get<Button>("button1").PerformClick();
            // Neither failed attempt may leave the port open or move the button and status out of
            // their closed state.
            Assert.False(this.FormPort.IsOpen);
            Assert.Equal(Port + " : Close!", this.Status(0));
            Assert.Equal("Open", this.Get<Button>("button1").Text);
            Assert.False(this.Get<Button>("button3").Enabled);
        }

        [Fact]
        public void StartWriteSendsTheSendBoxAndACarriageReturn()
        {
            this.OpenAt115200();
            this.Get<TextBox>("textBox2").Text = "11,12,";
            this.Get<Button>("button3").PerformClick();
            // Seven chars: the six from the send box plus the carriage return.
            var read = new char[7];
            // A read may return fewer chars than asked for, so the loop continues until all seven
            // are in.
            for (int count = 0; count < read.Length;)
                count += this.device.Read(read, count, read.Length - count);
            Assert.Equal("11,12,\r", new string(read));
            Assert.Equal("Write Bytes : 7", this.Status(1));

            this.Get<TextBox>("textBox2").Text = "";
            this.Get<Button>("button3").PerformClick();
            // Gives any bytes from the empty send time to arrive before checking that none did.
            Thread.Sleep(200);
            Assert.Equal(0, this.device.BytesToRead);
        }

        [Fact]
        public void ReceivedBytesShowOnlyWhileReceiverIsChecked()
        {
            int shownOn = 0;
            // Records which thread updated the read box, so the test can check it was the UI
            // thread.
            this.Get<TextBox>("textBox1").TextChanged += (sender, e) => shownOn = Thread.CurrentThread.ManagedThreadId;
            this.OpenAt115200();
            this.DeviceSends("ping");
            // Received text appears followed by a CRLF.
            Assert.Equal("ping\r\n", this.Get<TextBox>("textBox1").Text);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, shownOn);

            this.Get<CheckBox>("checkBox1").Checked = false;
            this.DeviceSends("pong");
            Assert.Equal("ping\r\n", this.Get<TextBox>("textBox1").Text);
            // With the box unchecked, the bytes are still taken out of the port buffer; they are
            // only not shown.
            Assert.Equal(0, this.FormPort.BytesToRead);
        }

        [Fact]
        public void ClearReadEmptiesTheReadBox()
        {
            // Fills the box directly, so no port needs to be open for this test.
            this.Get<TextBox>("textBox1").Text = "ping\r\n";
            this.Get<Button>("button2").PerformClick();
            Assert.Equal("", this.Get<TextBox>("textBox1").Text);
        }

        [Fact]
        public void SaveCsvAppendsTheSendBoxToLogTxt()
        {
            // Works in a fresh temp folder, so the relative log.txt is created there and removed
            // afterwards.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string previous = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            try
            {
                foreach (string text in new[] { "11,12,", "13,14,", "" })
                {
                    this.Get<TextBox>("textBox2").Text = text;
                    this.Get<Button>("button4").PerformClick();
                }
                // Two lines for three clicks: the empty send box adds no line.
                Assert.Equal(new[] { "11,12,", "13,14," }, File.ReadAllLines("log.txt"));
            }
            finally
            {
                // Restores the working directory so later tests resolve relative paths as before.
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
