/*
 * Dialog for the connection, network and display settings. The constructor copies each value of
 * the given configuration into its control, and the OK handler writes every control back into the
 * configuration field. Cancel has no handler, so closing with it changes nothing.
 * NumericUpDown.Value throws when a value lies outside 0 to Maximum, so the stored values must fit
 * the maxima that NewNumeric sets.
 */
using System;
using System.Windows.Forms;
using CALLARIO;

namespace Console {
    /// <summary>
    /// Окно настройки параметров соединения и работы. Значения заносятся
    /// в настройки только по кнопке ОК.
    /// </summary>
    public partial class Config : Form {
        /// <summary>
        /// Holds the values loaded by the constructor, and receives the edits only when OK is
        /// clicked.
        /// </summary>
        private ConfigStruct configuration;

        public Config(ref ConfigStruct configuration_) {
            InitializeComponent();
            configuration = configuration_;

            // Text is set after the list is filled, so a saved port name shows even if it is not
            // among the names found.
            comboBoxPort.Items.AddRange(ComChannel.GetPortNames());
            comboBoxPort.Text = configuration.port_name;
            numericBaudrate.Value = configuration.baudrate;
            checkBoxHalfDuplex.Checked = configuration.half_duplex;
            numericIpPort.Value = configuration.ip_port;
            checkBoxTcpIp.Checked = configuration.use_TCPIP_connection;
            numericPeriod.Value = configuration.period;
            checkBoxRemoteExchange.Checked = configuration.remote_exchange;
            numericLocalAddress.Value = configuration.local_address;
            numericRemoteAddress.Value = configuration.remote_address;
            checkBoxChannels.Checked = configuration.serv_channels;
            // An out-of-range index leaves nothing selected. For example, channel 7 with five
            // items gives -1.
            comboBoxChannel.SelectedIndex = (configuration.channel < comboBoxChannel.Items.Count) ? configuration.channel : -1;
            checkBoxRetrans.Checked = configuration.serv_retrans;
            comboBoxRetransType.SelectedIndex = (configuration.type_retrans < comboBoxRetransType.Items.Count) ? configuration.type_retrans : -1;
            numericRetransNum.Value = configuration.num_addresses;
            // retr_address must have at least eight entries, one for each address control.
            for (int i = 0; i < numericRetrAddress.Length; i++) {
                numericRetrAddress[i].Value = configuration.retr_address[i];
            }
            numericGroupAddress.Value = configuration.group_address;
            textBoxEncoding.Text = configuration.screen_encoding;
            numericXsize.Value = configuration.x_symb_cnt;
            numericYsize.Value = configuration.y_symb_cnt;
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            configuration.port_name = comboBoxPort.Text;
            // Each cast matches the maximum given to its control, so the value fits. For example,
            // the baud rate is at most uint.MaxValue.
            configuration.baudrate = (uint)numericBaudrate.Value;
            configuration.half_duplex = checkBoxHalfDuplex.Checked;
            configuration.ip_port = (ushort)numericIpPort.Value;
            configuration.use_TCPIP_connection = checkBoxTcpIp.Checked;
            configuration.period = (uint)numericPeriod.Value;
            configuration.remote_exchange = checkBoxRemoteExchange.Checked;
            configuration.local_address = (ushort)numericLocalAddress.Value;
            configuration.remote_address = (ushort)numericRemoteAddress.Value;
            configuration.serv_channels = checkBoxChannels.Checked;
            // With no selection, the previous channel is kept rather than being overwritten by -1.
            if (comboBoxChannel.SelectedIndex >= 0) {
                configuration.channel = (byte)comboBoxChannel.SelectedIndex;
            }
            configuration.serv_retrans = checkBoxRetrans.Checked;
            if (comboBoxRetransType.SelectedIndex >= 0) {
                configuration.type_retrans = (byte)comboBoxRetransType.SelectedIndex;
            }
            // Stored independently of the eight address fields. It is not checked against them.
            configuration.num_addresses = (byte)numericRetransNum.Value;
            for (int i = 0; i < numericRetrAddress.Length; i++) {
                configuration.retr_address[i] = (ushort)numericRetrAddress[i].Value;
            }
            configuration.group_address = (ushort)numericGroupAddress.Value;
            configuration.screen_encoding = textBoxEncoding.Text;
            configuration.x_symb_cnt = (byte)numericXsize.Value;
            configuration.y_symb_cnt = (byte)numericYsize.Value;
        }
    }
}
