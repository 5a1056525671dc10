namespace Console {
	partial class Config {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.comboBoxPort = new System.Windows.Forms.ComboBox();
			this.numericBaudrate = NewNumeric(uint.MaxValue);
			this.checkBoxHalfDuplex = new System.Windows.Forms.CheckBox();
			this.numericIpPort = NewNumeric(ushort.MaxValue);
			this.checkBoxTcpIp = new System.Windows.Forms.CheckBox();
			this.numericPeriod = NewNumeric(uint.MaxValue);
			this.checkBoxRemoteExchange = new System.Windows.Forms.CheckBox();
			this.numericLocalAddress = NewNumeric(ushort.MaxValue);
			this.numericRemoteAddress = NewNumeric(ushort.MaxValue);
			this.checkBoxChannels = new System.Windows.Forms.CheckBox();
			this.comboBoxChannel = new System.Windows.Forms.ComboBox();
			this.checkBoxRetrans = new System.Windows.Forms.CheckBox();
			this.comboBoxRetransType = new System.Windows.Forms.ComboBox();
			this.numericRetransNum = NewNumeric(byte.MaxValue);
			this.numericRetrAddress = new System.Windows.Forms.NumericUpDown[8];
			for (int i = 0; i < this.numericRetrAddress.Length; i++) {
				this.numericRetrAddress[i] = NewNumeric(ushort.MaxValue);
			}
			this.numericGroupAddress = NewNumeric(ushort.MaxValue);
			this.textBoxEncoding = new System.Windows.Forms.TextBox();
			this.numericXsize = NewNumeric(byte.MaxValue);
			this.numericYsize = NewNumeric(byte.MaxValue);
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// comboBoxChannel, comboBoxRetransType
			//
			this.comboBoxChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxChannel.Items.AddRange(new object[] { "Р1", "Р2", "Р3", "Р4", "Интернет" });
			this.comboBoxRetransType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxRetransType.Items.AddRange(new object[] { "последовательная", "по приоритету", "по группе", "общая" });
			//
			// tableLayoutPanel1
			//
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 4;
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			AddRow("COM порт", this.comboBoxPort);
			AddRow("Скорость COM порта", this.numericBaudrate);
			AddRow("Полудуплексный режим", this.checkBoxHalfDuplex);
			AddRow("IP порт", this.numericIpPort);
			AddRow("Соединение TCP/IP", this.checkBoxTcpIp);
			AddRow("Период опроса, мс", this.numericPeriod);
			AddRow("Удаленный обмен", this.checkBoxRemoteExchange);
			AddRow("Локальный адрес", this.numericLocalAddress);
			AddRow("Удаленный адрес", this.numericRemoteAddress);
			AddRow("Использование каналов", this.checkBoxChannels);
			AddRow("Активный канал", this.comboBoxChannel);
			AddRow("Использование ретрансляции", this.checkBoxRetrans);
			AddRow("Тип ретрансляции", this.comboBoxRetransType);
			AddRow("Число ретрансляторов", this.numericRetransNum);
			for (int i = 0; i < this.numericRetrAddress.Length; i++) {
				AddRow("Адрес ретранслятора " + (i + 1), this.numericRetrAddress[i]);
			}
			AddRow("Группа ретрансляции", this.numericGroupAddress);
			AddRow("Кодировка экрана", this.textBoxEncoding);
			AddRow("Ширина дисплея в символах", this.numericXsize);
			AddRow("Высота дисплея в символах", this.numericYsize);
			AddRow("", this.buttonOK);
			AddRow("", this.buttonCancel);
			//
			// buttonOK
			//
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Text = "ОК";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			//
			// buttonCancel
			//
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Отмена";
			//
			// Config
			//
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Config";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Конфигурация";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private static System.Windows.Forms.NumericUpDown NewNumeric(decimal maximum_) {
			System.Windows.Forms.NumericUpDown numeric = new System.Windows.Forms.NumericUpDown();
			numeric.Maximum = maximum_;
			return numeric;
		}

		private void AddRow(string caption_, System.Windows.Forms.Control control_) {
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.AutoSize = true;
			label.Anchor = System.Windows.Forms.AnchorStyles.Left;
			label.Text = caption_;
			control_.Width = 160;
			this.tableLayoutPanel1.Controls.Add(label);
			this.tableLayoutPanel1.Controls.Add(control_);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.ComboBox comboBoxPort;
		private System.Windows.Forms.NumericUpDown numericBaudrate;
		private System.Windows.Forms.CheckBox checkBoxHalfDuplex;
		private System.Windows.Forms.NumericUpDown numericIpPort;
		private System.Windows.Forms.CheckBox checkBoxTcpIp;
		private System.Windows.Forms.NumericUpDown numericPeriod;
		private System.Windows.Forms.CheckBox checkBoxRemoteExchange;
		private System.Windows.Forms.NumericUpDown numericLocalAddress;
		private System.Windows.Forms.NumericUpDown numericRemoteAddress;
		private System.Windows.Forms.CheckBox checkBoxChannels;
		private System.Windows.Forms.ComboBox comboBoxChannel;
		private System.Windows.Forms.CheckBox checkBoxRetrans;
		private System.Windows.Forms.ComboBox comboBoxRetransType;
		private System.Windows.Forms.NumericUpDown numericRetransNum;
		private System.Windows.Forms.NumericUpDown[] numericRetrAddress;
		private System.Windows.Forms.NumericUpDown numericGroupAddress;
		private System.Windows.Forms.TextBox textBoxEncoding;
		private System.Windows.Forms.NumericUpDown numericXsize;
		private System.Windows.Forms.NumericUpDown numericYsize;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
