/*
 * Provides a small serial-port terminal window: on load it lists the machine's serial ports,
 * offers four baud rates and starts a one-second clock in the status bar. The Open/Close button
 * opens the chosen port as 8N1 and subscribes to incoming data, which is marshalled to the UI
 * thread and appended to the upper text box while the Receiver box is ticked. Start Write sends
 * the lower text box followed by a carriage return, and Save CSV appends that same text to
 * log.txt. Start Write is enabled only while the port is open.
 */
namespace RAS
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.IO.Ports;
    using System.Windows.Forms;

    /// <summary>
    /// The main window; all state is per-form and every handler is wired in InitializeComponent.
    /// </summary>
    public class RasForm : Form
    {
        /// <summary>
        /// Owned by the components container, so disposing the form also disposes the port.
        /// </summary>
        private SerialPort serialPort1;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private BackgroundWorker backgroundWorker1;
        private TextBox textBox1;
        private PictureBox pictureBox1;
        private Button button1;
        private Button button2;
        private TextBox textBox2;
        private Button button3;
        private Button button4;
        private CheckBox checkBox1;
        private IContainer components;
        /// <summary>
        /// Last port name taken from comboBox1 on Open; it is shown in the status label on both
        /// open and close, and stays empty if nothing was selected.
        /// </summary>
        private string Portname;
        private bool PortStatus;
        private int Port_ReadIndex;
        private string windir;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private Timer timer1;
        private byte[] ReceiverBytes;

        /// <summary>
        /// Standard dispose pattern: managed components are released only when disposing is true,
        /// and base.Dispose always runs even if releasing them throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            else
                base.Dispose(false);
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                IContainer components = this.components;
                if (components != null)
                    components.Dispose();
                
            }
        }

        /// <summary>
        /// If InitializeComponent throws, the half-built form is disposed in the finally before the
        /// exception propagates to the caller.
        /// </summary>
        public RasForm()
        {
            this.Portname = "";
            this.PortStatus = false;
            this.Port_ReadIndex = 0;
            this.ReceiverBytes = new byte[4096];
            bool initialized = false;
            try
            {
                this.InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Builds every control, sets its layout and wires its events; the picture and icon come
        /// from the form's resource file. Serial read and write calls time out after 500 ms. Start
        /// Write begins disabled, and Receiver begins checked so incoming text is shown by default.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = (IContainer)new Container();
            System.ComponentModel.ComponentResourceManager componentResourceManager = (System.ComponentModel.ComponentResourceManager)new System.ComponentModel.ComponentResourceManager(typeof(RasForm));
            this.serialPort1 = new SerialPort(this.components);
            this.comboBox1 = new ComboBox();
            this.comboBox2 = new ComboBox();
            this.backgroundWorker1 = new BackgroundWorker();
            this.textBox1 = new TextBox();
            this.pictureBox1 = new PictureBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.textBox2 = new TextBox();
            this.button3 = new Button();
            this.button4 = new Button();
            this.checkBox1 = new CheckBox();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new ToolStripStatusLabel();
            this.timer1 = new Timer(this.components);
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.statusStrip1.SuspendLayout();
            ((Control)this).SuspendLayout();
            this.serialPort1.ReadTimeout = 500;
            this.serialPort1.WriteTimeout = 500;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(460, 94);
            this.comboBox1.Margin = new Padding(4);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(81, 23);
            this.comboBox1.TabIndex = 0;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new Point(460, 127);
            this.comboBox2.Margin = new Padding(4);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new Size(81, 23);
            this.comboBox2.TabIndex = 1;
            this.comboBox2.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.textBox1.AcceptsReturn = true;
            this.textBox1.AcceptsTab = true;
            this.textBox1.Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.textBox1.Location = new Point(7, 6);
            this.textBox1.Margin = new Padding(4);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(445, 219);
            this.textBox1.TabIndex = 2;
            this.pictureBox1.Image = (Image)componentResourceManager.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(467, 8);
            this.pictureBox1.Margin = new Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(65, 65);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            this.button1.Location = new Point(460, 161);
            this.button1.Margin = new Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new Size(82, 29);
            this.button1.TabIndex = 4;
            this.button1.Text = "Open";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(460, 198);
            this.button2.Margin = new Padding(4);
            this.button2.Name = "button2";
            this.button2.Size = new Size(82, 29);
            this.button2.TabIndex = 5;
            this.button2.Text = "Clear Read";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.textBox2.Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.textBox2.Location = new Point(7, 248);
            this.textBox2.Margin = new Padding(4);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = ScrollBars.Vertical;
            this.textBox2.Size = new Size(445, 106);
            this.textBox2.TabIndex = 6;
            this.textBox2.Text = "11,12,";
            this.button3.Enabled = false;
            this.button3.Location = new Point(460, 248);
            this.button3.Margin = new Padding(4);
            this.button3.Name = "button3";
            this.button3.Size = new Size(82, 29);
            this.button3.TabIndex = 7;
            this.button3.Text = "Start Write";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            this.button4.Location = new Point(460, 285);
            this.button4.Margin = new Padding(4);
            this.button4.Name = "button4";
            this.button4.Size = new Size(82, 29);
            this.button4.TabIndex = 8;
            this.button4.Text = "Save CSV";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = CheckState.Checked;
            this.checkBox1.Location = new Point(461, 335);
            this.checkBox1.Margin = new Padding(4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(81, 19);
            this.checkBox1.TabIndex = 9;
            this.checkBox1.Text = " Receiver";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            this.statusStrip1.Items.AddRange(new ToolStripItem[3]
            {
        (ToolStripItem) this.toolStripStatusLabel1,
        (ToolStripItem) this.toolStripStatusLabel2,
        (ToolStripItem) this.toolStripStatusLabel3
            });
            this.statusStrip1.Location = new Point(0, 354);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(545, 22);
            this.statusStrip1.TabIndex = 10;
            this.statusStrip1.Text = "statusStrip1";
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new Size(38, 17);
            this.toolStripStatusLabel1.Text = "Close";
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new Size(433, 17);
            this.toolStripStatusLabel2.Spring = true;
            this.toolStripStatusLabel2.Text = "status ready!";
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new Size(59, 17);
            this.toolStripStatusLabel3.Text = "hh:mm:ss";
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.AutoScaleDimensions = new SizeF(7f, 15f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(545, 376);
            this.Controls.Add((Control)this.statusStrip1);
            this.Controls.Add((Control)this.checkBox1);
            this.Controls.Add((Control)this.button4);
            this.Controls.Add((Control)this.button3);
            this.Controls.Add((Control)this.textBox2);
            this.Controls.Add((Control)this.button2);
            this.Controls.Add((Control)this.button1);
            this.Controls.Add((Control)this.pictureBox1);
            this.Controls.Add((Control)this.textBox1);
            this.Controls.Add((Control)this.comboBox2);
            this.Controls.Add((Control)this.comboBox1);
            this.Font = new Font("Arial", 9f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, (byte)0);
            this.ForeColor = SystemColors.HotTrack;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RasForm";
            this.Text = "RIS Tools V1.0";
            this.Load += new EventHandler(this.RasForm_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs once when the form first loads: the port list is filled first, then the baud list,
        /// then the clock is started.
        /// </summary>
        private void RasForm_Load(object sender, EventArgs e)
        {
            this.SerialPort_Init();
            this.SerialPort_Para_Init();
            this.StatusStrip_Init();
            this.windir = Environment.GetEnvironmentVariable("windir");
        }

        /// <summary>
        /// Toggles the port. When closing, it disables writing and detaches the receive handler.
        /// The new delegate still removes the one added on open, because delegates compare equal by
        /// target and method.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (this.serialPort1.IsOpen)
            {
                this.serialPort1.Close();
                this.button3.Enabled = false;
                this.toolStripStatusLabel1.Text = (string)this.Portname + " : Close!";
                this.button1.Text = "Open";
                SerialDataReceivedEventHandler receivedEventHandler = new SerialDataReceivedEventHandler(this.OnDataReceived);
                this.serialPort1.DataReceived -= receivedEventHandler;
            }
            else
            {
                // Frame format is fixed at no parity, 8 data bits, 1 stop bit; only the port name
                // and baud rate come from the UI.
                this.serialPort1.Parity = Parity.None;
                this.serialPort1.DataBits = 8;
                this.serialPort1.StopBits = StopBits.One;
                if (this.comboBox1.SelectedItem != null && this.comboBox1.SelectedItem != (object)"")
                {
                    this.Portname = this.comboBox1.SelectedItem.ToString();
                    this.serialPort1.PortName = this.Portname;
                }
                // Any failure in setting the baud rate or opening the port is printed to the
                // console. The button then still reads "Open" and writing stays disabled, because
                // those lines run only after Open succeeds.
                try
                {
                    if (this.comboBox2.SelectedItem != (object)"")
                        this.serialPort1.BaudRate = Convert.ToInt32(this.comboBox2.SelectedItem);
                    this.serialPort1.Open();
                    this.button3.Enabled = true;
                    SerialDataReceivedEventHandler receivedEventHandler = new SerialDataReceivedEventHandler(this.OnDataReceived);
                    // The handler is attached only after a successful Open, so it never fires for
                    // a port that failed to open.
                    this.serialPort1.DataReceived += receivedEventHandler;
                    this.toolStripStatusLabel1.Text = (string)this.Portname + " : Open!";
                    this.button1.Text = "Close";
                }
                catch (IOException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                catch (UnauthorizedAccessException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Fills the port list from the names the OS reports and preselects the first. With no
        /// ports present, setting index 0 throws, and that exception is caught and printed.
        /// </summary>
        private void SerialPort_Init()
        {
            string[] portNames;
            try
            {
                portNames = SerialPort.GetPortNames();
                for (int index = 0; index < portNames.Length; ++index)
                {
                    string str = portNames[index];
                    this.comboBox1.Items.Add((object)str);
                }
                this.comboBox1.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Baud rates are stored as strings; button1_Click turns the selected one into an int with
        /// Convert.ToInt32, so 9600 is used unless the user changes it.
        /// </summary>
        private void SerialPort_Para_Init()
        {
            this.comboBox2.Items.Add((object)"9600");
            this.comboBox2.Items.Add((object)"19200");
            this.comboBox2.Items.Add((object)"38400");
            this.comboBox2.Items.Add((object)"115200");
            this.comboBox2.SelectedIndex = 0;
        }

        /// <summary>
        /// Writes the time at once so the "hh:mm:ss" placeholder is replaced before the first tick,
        /// then refreshes every 1000 ms through timer1_Tick.
        /// </summary>
        private void StatusStrip_Init()
        {
            DateTime now = DateTime.Now;
            this.toolStripStatusLabel3.Text = now.ToString("yyyy-MM-dd HH:mm:ss");
            this.timer1.Interval = 1000;
            this.timer1.Start();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.textBox1.Text = string.Empty;
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!this.backgroundWorker1.CancellationPending)
            {
            }
            e.Cancel = true;
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Console.WriteLine(((object)e).ToString() + "\r\n");
            }
            else if (e.Error != null)
            {
                Console.WriteLine(((object)e).ToString() + "\r\n");
            }
            else
            {
                Console.WriteLine("SerialPort Receiver Stop!\r\n");
            }
        }

        /// <summary>
        /// DataReceived is raised on a thread-pool thread, not the UI thread, so the text box
        /// update is posted with BeginInvoke. The UI update sits in the finally block, so it runs
        /// even when the read fails; str1 is then null and only a line break is appended. Each
        /// received chunk is followed by "\r\n", so one device message may span several lines.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string str1 = (string)null;
            try
            {
                str1 = this.serialPort1.ReadExisting();
            }
            catch (TimeoutException ex)
            {
                Console.WriteLine(ex.ToString() + "\r\n");
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine(ex.ToString() + "\r\n");
            }
            finally
            {
                this.BeginInvoke((MethodInvoker)delegate
                {
                    // The checkbox is read on the UI thread when the update runs, so unticking it
                    // discards data that arrives from then on rather than buffering it.
                    if (this.checkBox1.Checked)
                        this.textBox1.Text = this.textBox1.Text + str1 + "\r\n";
                });
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            this.toolStripStatusLabel3.Text = now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Sends the lower text box as a string terminated by a single carriage return; nothing is
        /// sent when the box is empty.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            string str = (string)null;
            str = "";
            if (this.textBox2.Text.Length != 0)
            {
                str = this.textBox2.Text + "\r";
                try
                {
                    this.serialPort1.Write(str);
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                catch (ArgumentNullException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                catch (TimeoutException ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                finally
                {
                    // Reports the string's character count, and does so even if the write threw.
                    // For example, the default "11,12," plus "\r" gives "Write Bytes : 7".
                    int length = str.Length;
                    this.toolStripStatusLabel2.Text = "Write Bytes : " + length.ToString();
                }
            }
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Appends the lower text box, plus a line ending, to log.txt in the current working
        /// directory, creating the file on first use; nothing is written when the box is empty.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            string log = (string)null;
            string contents = (string)null;
            StreamWriter streamWriter1 = (StreamWriter)null;
            StreamWriter streamWriter2 = (StreamWriter)null;
            log = "log.txt";
            contents = this.textBox2.Text;
            if (contents != "")
            {
                // The two branches differ only in how the file is opened (File.AppendText versus
                // File.CreateText) and in which exceptions they catch.
                if (File.Exists(log))
                {
                    try
                    {
                        streamWriter1 = File.AppendText(log);
                        streamWriter1.WriteLine(contents);
                        streamWriter1.Close();
                    }
                    catch (IOException)
                    {
                        Console.WriteLine(((object)e).ToString() + "\r\n");
                    }
                    catch (ArgumentNullException)
                    {
                        Console.WriteLine(((object)e).ToString() + "\r\n");
                    }
                    catch (ArgumentException)
                    {
                        Console.WriteLine(((object)e).ToString() + "\r\n");
                    }
                }
                else
                {
                    try
                    {
                        streamWriter2 = File.CreateText(log);
                        streamWriter2.WriteLine(contents);
                        streamWriter2.Close();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Console.WriteLine(((object)e).ToString() + "\r\n");
                    }
                    catch (ArgumentException)
                    {
                        Console.WriteLine(((object)e).ToString() + "\r\n");
                    }
                    catch (NotSupportedException)
                    {
                        Console.WriteLine(((object)e).ToString() + "\r\n");
                    }
                }
            }
        }
    }
}
