/*
 * Emulates a keypad terminal with a small character display for a device reached through the
 * CALLARIO library. Keystrokes and on-screen button clicks become key codes sent through
 * TinExternalConsoleTask, and the screen images the task reports are drawn in pictureBox1.
 * Settings live in an XML document that LoadConfiguration reads, or first creates with defaults,
 * before InitializeTinet copies them into the library objects, so the constructor's call order
 * matters. Physical keys are mapped in the KeyDown and KeyPress handlers onto the on-screen
 * buttons, whose Click handlers pick a code from the latched shift state. Display updates arriving
 * from the task's events are marshalled to the UI thread with BeginInvoke, replace text_img and
 * attr_img, and force a repaint, while timer1 toggles the blink phase that the paint handler
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using CALLARIO;

namespace Console {
	public partial class Form1 : Form {
        /// <summary>
        /// A relative path, so the settings file is read and written in the process's current
        /// working directory rather than necessarily next to the executable.
        /// </summary>
        private const string setting_path = @".\Settings.cfg";
        /// <summary>
        /// Holds the connection, network and display settings. LoadConfiguration fills it from the
        /// XML, the Config dialog receives it by reference, SaveConfiguration writes it back, and
        /// UpdateTinetSettings pushes it into the CALLARIO objects.
        /// </summary>
        private ConfigStruct configuration = new ConfigStruct();

        /// <summary>
        /// Becomes true only after StartWork has succeeded, and is cleared whenever StopWork runs.
        /// It decides whether the Work item starts or stops a session and whether closing the form
        /// must stop one.
        /// </summary>
        private bool working_flag;
        /// <summary>
        /// Relative to the current directory, like setting_path; buttonContent_Click reports any
        /// failure to open it with a message box.
        /// </summary>
        private string help_path = @".\ConsoleHelp.chm";
        private AboutBox1 about_box;
        private Config config_form;

        /// <summary>
        /// Width of the display grid in characters. The default of 16 is used for the initial
        /// sizing; buttonWork_Click replaces it from configuration before each session, and line
        /// wrapping and painting both read it.
        /// </summary>
        private int x_symb_cnt = 16;
        /// <summary>
        /// Height of the display grid in rows. Like x_symb_cnt, it is taken from configuration only
        /// when a session starts, and it bounds the highlight scan in pictureBox1_Paint.
        /// </summary>
        private int y_symb_cnt = 2;
        /// <summary>
        /// The latched shift state, which is flipped only in buttonShift_Click. Every keypad Click
        /// handler reads it to choose between its plain and shifted code, and SetKeyboardLayout
        /// reads it to choose the captions.
        /// </summary>
        private bool shift_keep_flag;
        /// <summary>
        /// Toggled by timer1 every 400 ms. When it is false, the paint handler draws plain text;
        /// when it is true, it hides flashing messages or adds the inverted highlight cells.
        /// </summary>
        private bool flash_phase;

        private string text_img = ""; // объект, содержащий передаваемое сообщение
        private bool mode_img; // признак формата динамического текста
        private bool flash_img; // признак мерцания
        /// <summary>
        /// Stays null until the first CreateNewFormatScreen call. The paint handler reads it only
        /// when mode_img is true, and mode_img is set only after attr_img has been assigned, so the
        /// null is never reached.
        /// </summary>
        private BitArray attr_img; // флаги голубого выделения знака

        /// <summary>
        /// Created in InitializeTinet, which registers it first and then adds the channel, the
        /// services and the console task to it; UpdateTinetSettings sets its SelfAddress.
        /// </summary>
        private CALLARIO.Manager TinManager;
        /// <summary>
        /// Serial link to the device. It starts as COM1 at 19200 baud, and UpdateTinetSettings
        /// overwrites its port name, baud rate and RS485 mode from configuration.
        /// </summary>
        private CALLARIO.ComChannel TinComChannel;
        private CALLARIO.MultichannelGatewayService TinGatewayService;
        private CALLARIO.ChannelService TinChannelService;
        private CALLARIO.RetransService TinRetransService;
        /// <summary>
        /// Sends the key codes and raises ConnectingEvent and RefreshDisplayEvent. These events
        /// reach the display through ConnectingDisplay and RefreshDisplay.
        /// </summary>
        private CALLARIO.ExternalConsoleTask TinExternalConsoleTask;

        /// <summary>
        /// Working copies of the configuration flags, refreshed by UpdateTinetSettings. StartWork
        /// and StopWork read these copies, not configuration, so the flags change only when new
        /// settings are applied.
        /// </summary>
        private bool use_TCPIP_connection; // признак работы через TCP/IP
        private bool remote_exchange; // признак удаленного обмена
        /// <summary>
        /// Set by UpdateTinetSettings only when both the stored flag and remote_exchange are true.
        /// With remote exchange off, channels stay off whatever the stored flag says.
        /// </summary>
        private bool serv_channels; // признак использования каналов
        /// <summary>
        /// Like serv_channels, this is true only when remote exchange is also on.
        /// </summary>
        private bool serv_retrans; // признак использования транкинга


        /// <summary>
        /// In-memory copy of the settings file. LoadConfiguration loads it, and it must be loaded
        /// before any SaveToXmlNode call, because saving only rewrites nodes that already exist in
        /// it.
        /// </summary>
        private XmlDocument xmlfile = new XmlDocument();


        /// <summary>
        /// Evaluates the XPath in node_path and copies the first child node's value, which is the
        /// element's text. A missing element, or one with no child, leaves value unchanged, so the
        /// caller's default survives.
        /// </summary>
        public void LoadFromXmlNode(string node_path, ref string value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                value = node.FirstChild.Value;
            }
        }
        /// <summary>
        /// The parse is done into a local and is assigned only on success. Unparsable text such as
        /// "yes" therefore keeps the caller's value, and both the "true" written by the XML writer
        /// and the "True" written by SaveToXmlNode are accepted.
        /// </summary>
        public void LoadFromXmlNode(string node_path, ref bool value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            bool new_value;
            if (node != null && node.FirstChild != null &&
                     bool.TryParse(node.FirstChild.Value, out new_value)) {
                value = new_value;
            }
        }
        /// <summary>
        /// Same pattern as the bool overload. If int.TryParse rejects the text, for example "12a"
        /// or a number beyond the int range, the previous value stays.
        /// </summary>
        public void LoadFromXmlNode(string node_path, ref int value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            int new_value;
            if (node != null && node.FirstChild != null &&
                     int.TryParse(node.FirstChild.Value, out new_value)) {
                value = new_value;
            }
        }
        /// <summary>
        /// A negative text such as "-1" fails uint.TryParse and leaves the value unchanged, rather
        /// than wrapping.
        /// </summary>
        public void LoadFromXmlNode(string node_path, ref uint value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            uint new_value;
            if (node != null && node.FirstChild != null &&
                     uint.TryParse(node.FirstChild.Value, out new_value)) {
                value = new_value;
            }
        }
        /// <summary>
        /// ushort accepts 0 to 65535. A stored "70000" fails to parse, so the caller keeps its
        /// earlier value.
        /// </summary>
        public void LoadFromXmlNode(string node_path, ref ushort value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            ushort new_value;
            if (node != null && node.FirstChild != null &&
                     ushort.TryParse(node.FirstChild.Value, out new_value)) {
                value = new_value;
            }
        }
        /// <summary>
        /// byte accepts 0 to 255. For example, "300" is rejected and the field keeps whatever it
        /// held before this call.
        /// </summary>
        public void LoadFromXmlNode(string node_path, ref byte value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            byte new_value;
            if (node != null && node.FirstChild != null &&
                     byte.TryParse(node.FirstChild.Value, out new_value)) {
                value = new_value;
            }
        }

        /// <summary>
        /// Overwrites the text of an existing element in xmlfile only; nothing reaches disk until
        /// xmlfile.Save. If the element is missing or has no child node, the call does nothing and
        /// reports nothing.
        /// </summary>
        public void SaveToXmlNode(string node_path, ref string value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                node.FirstChild.Value = value;
            }
        }
        /// <summary>
        /// Writes bool.ToString(), giving "True" or "False", which the bool LoadFromXmlNode
        /// overload parses back.
        /// </summary>
        public void SaveToXmlNode(string node_path, ref bool value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                node.FirstChild.Value = value.ToString();
            }
        }
        /// <summary>
        /// The ref parameter is only read here; the overloads use ref simply so that their
        /// signatures match the Load counterparts.
        /// </summary>
        public void SaveToXmlNode(string node_path, ref int value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                node.FirstChild.Value = value.ToString();
            }
        }
        public void SaveToXmlNode(string node_path, ref uint value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                node.FirstChild.Value = value.ToString();
            }
        }
        public void SaveToXmlNode(string node_path, ref ushort value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                node.FirstChild.Value = value.ToString();
            }
        }
        public void SaveToXmlNode(string node_path, ref byte value) {
            XmlNode node = xmlfile.SelectSingleNode(node_path);
            if (node != null && node.FirstChild != null) {
                node.FirstChild.Value = value.ToString();
            }
        }

        /// <summary>
        /// загрузка конфигурации изменяемых настроек
        /// </summary>
        private void LoadConfiguration() {
            // First-run branch. It writes a complete settings file built from the defaults already
            // held in configuration, then loads that file so that later SaveToXmlNode calls find
            // every element.
            if (!File.Exists(setting_path)) {
                using (XmlTextWriter xmlwriter = 
                       new XmlTextWriter(setting_path,
                                         System.Text.Encoding.UTF8)) {
                    // Indented output keeps the file readable, and the interleaved XML comments
                    // label each setting for anyone who edits the file by hand.
                    xmlwriter.Formatting = Formatting.Indented;
                    xmlwriter.WriteStartDocument();
                    xmlwriter.WriteStartElement("Config");

                    //Положение консоли
                    xmlwriter.WriteComment("Положение консоли");
                    xmlwriter.WriteStartElement("Location");
                    // Moves the form itself to 300,200 as well as recording that position; the
                    // designer sets StartPosition to Manual, so this location is the one that is
                    // used.
                    this.Location = new Point(300,200);
                    xmlwriter.WriteComment("координата по X");
                    xmlwriter.WriteStartElement("X");
                    xmlwriter.WriteValue(this.Location.X);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("координата по Y");
                    xmlwriter.WriteStartElement("Y");
                    xmlwriter.WriteValue(this.Location.Y);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteEndElement();
                    //Настройки соединения
                    xmlwriter.WriteComment("Настройки соединения");
                    xmlwriter.WriteStartElement("ConnectionSettings");
                    xmlwriter.WriteComment("COM порт");
                    xmlwriter.WriteStartElement("Port");
                    // Each element name written here must match the XPath strings in the load
                    // branch below and in SaveConfiguration; renaming one in only one place
                    // silently stops that setting from loading or saving.
                    xmlwriter.WriteValue(configuration.port_name);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("скорость COM порта");
                    xmlwriter.WriteStartElement("Baudrate");
                    xmlwriter.WriteValue(configuration.baudrate);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("использование полудуплексного режима");
                    xmlwriter.WriteStartElement("HalfDuplex");
                    xmlwriter.WriteValue(configuration.half_duplex);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("IP порт");
                    xmlwriter.WriteStartElement("IP_Port");
                    xmlwriter.WriteValue(configuration.ip_port);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("использование TCP/IP соединения");
                    xmlwriter.WriteStartElement("TCP_IP_Usage");
                    xmlwriter.WriteValue(configuration.use_TCPIP_connection);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("Период опроса");
                    xmlwriter.WriteStartElement("Period");
                    xmlwriter.WriteValue(configuration.period);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteEndElement();
                    //Настройки работы в сети
                    xmlwriter.WriteComment("Настройки работы в сети");
                    xmlwriter.WriteStartElement("NetWorkSetting");
                    xmlwriter.WriteComment("удаленный обмен");
                    xmlwriter.WriteStartElement("RemoteExchange");
                    xmlwriter.WriteValue(configuration.remote_exchange);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("локальный адрес");
                    xmlwriter.WriteStartElement("LocalAddr");
                    xmlwriter.WriteValue(configuration.local_address);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("удаленный адрес");
                    xmlwriter.WriteStartElement("RemoteAddr");
                    xmlwriter.WriteValue(configuration.remote_address);
                    xmlwriter.WriteEndElement();

                    xmlwriter.WriteComment("использование каналов");
                    xmlwriter.WriteStartElement("ChannelsService");
                    xmlwriter.WriteValue(configuration.serv_channels);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("номер активного канала начиная с 0 в списке {Р1,Р2,Р3,Р4,Интернет}");
                    xmlwriter.WriteStartElement("ChannelNum");
                    xmlwriter.WriteValue(configuration.channel);
                    xmlwriter.WriteEndElement();

                    xmlwriter.WriteComment("использование ретрансляции");
                    xmlwriter.WriteStartElement("RetransService");
                    xmlwriter.WriteValue(configuration.serv_retrans);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("тип ретрансляции");
                    xmlwriter.WriteStartElement("RetransType");
                    xmlwriter.WriteValue(configuration.type_retrans);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("число ретрансляторов");
                    xmlwriter.WriteStartElement("RetransNum");
                    xmlwriter.WriteValue(configuration.num_addresses);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адреса ретрансляторов");
                    xmlwriter.WriteStartElement("RetransAddresses");
                    xmlwriter.WriteComment("адрес 1");
                    xmlwriter.WriteStartElement("RetransAddress1");
                    // The eight RetransAddress elements read fixed indices 0 to 7, so retr_address
                    // must have at least eight entries whatever num_addresses says.
                    xmlwriter.WriteValue(configuration.retr_address[0]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 2");
                    xmlwriter.WriteStartElement("RetransAddress2");
                    xmlwriter.WriteValue(configuration.retr_address[1]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 3");
                    xmlwriter.WriteStartElement("RetransAddress3");
                    xmlwriter.WriteValue(configuration.retr_address[2]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 4");
                    xmlwriter.WriteStartElement("RetransAddress4");
                    xmlwriter.WriteValue(configuration.retr_address[3]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 5");
                    xmlwriter.WriteStartElement("RetransAddress5");
                    xmlwriter.WriteValue(configuration.retr_address[4]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 6");
                    xmlwriter.WriteStartElement("RetransAddress6");
                    xmlwriter.WriteValue(configuration.retr_address[5]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 7");
                    xmlwriter.WriteStartElement("RetransAddress7");
                    xmlwriter.WriteValue(configuration.retr_address[6]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("адрес 8");
                    xmlwriter.WriteStartElement("RetransAddress8");
                    xmlwriter.WriteValue(configuration.retr_address[7]);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("группа ретрансляции");
                    xmlwriter.WriteStartElement("RetransGroup");
                    xmlwriter.WriteValue(configuration.group_address);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteEndElement();
                    //Настройки интерфейса
                    xmlwriter.WriteComment("Настройки интерфейса");
                    xmlwriter.WriteStartElement("InterfaceSetting");
                    xmlwriter.WriteComment("ширина дисплея в символах");
                    xmlwriter.WriteStartElement("DisplayXsize");
                    xmlwriter.WriteValue(configuration.x_symb_cnt);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("высота дисплея в символах");
                    xmlwriter.WriteStartElement("DisplayYsize");
                    xmlwriter.WriteValue(configuration.y_symb_cnt);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteComment("кодировка");
                    xmlwriter.WriteStartElement("ScreenEncoding");
                    xmlwriter.WriteValue(configuration.screen_encoding);
                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteEndElement();

                    xmlwriter.WriteEndElement();
                    xmlwriter.WriteEndDocument();
                    // Disposing the writer at the end of the using block also closes it; either
                    // way the file is closed before xmlfile.Load reopens it just below.
                    xmlwriter.Flush();
                    xmlwriter.Close();
                }
                // Loading the freshly written file gives xmlfile the same structure in both
                // branches, so SaveLocation and SaveConfiguration work after the very first run
                // too.
                xmlfile.Load(setting_path);
            }
            else {
                // XmlDocument.Load throws on a malformed file, and nothing in this method catches
                // that exception, so it propagates out to the constructor that called
                // LoadConfiguration.
                xmlfile.Load(setting_path);

                //Положение консоли
                int x_coord=0;
                // x_coord is reset to 0 before each read, so a missing X or Y element places that
                // edge at 0 rather than reusing the other coordinate.
                LoadFromXmlNode(@"/Config/Location/X", ref x_coord);
                this.Left = x_coord;
                x_coord=0;
                LoadFromXmlNode(@"/Config/Location/Y", ref x_coord);
                this.Top = x_coord;

                //Настройки соединения
                LoadFromXmlNode(@"/Config/ConnectionSettings/Port",  ref configuration.port_name);
                // Every following read keeps the field's existing value when its element is absent
                // or unparsable, so a file lacking some elements still loads the rest.
                LoadFromXmlNode(@"/Config/ConnectionSettings/Baudrate",  ref configuration.baudrate);
                LoadFromXmlNode(@"/Config/ConnectionSettings/HalfDuplex",  ref configuration.half_duplex);
                LoadFromXmlNode(@"/Config/ConnectionSettings/IP_Port",  ref configuration.ip_port);
                LoadFromXmlNode(@"/Config/ConnectionSettings/TCP_IP_Usage",  ref configuration.use_TCPIP_connection);
                LoadFromXmlNode(@"/Config/ConnectionSettings/Period",  ref configuration.period);
                //Настройки работы в сети
                LoadFromXmlNode(@"/Config/NetWorkSetting/RemoteExchange",  ref configuration.remote_exchange);
                LoadFromXmlNode(@"/Config/NetWorkSetting/LocalAddr",  ref configuration.local_address);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RemoteAddr",  ref configuration.remote_address);
                
                LoadFromXmlNode(@"/Config/NetWorkSetting/ChannelsService",  ref configuration.serv_channels);
                LoadFromXmlNode(@"/Config/NetWorkSetting/ChannelNum",  ref configuration.channel);

                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransService",  ref configuration.serv_retrans);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransType",  ref configuration.type_retrans);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransNum",  ref configuration.num_addresses);
                // The addresses fill fixed slots regardless of RetransNum. UpdateTinetSettings
                // later uses only the first num_addresses of them.
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress1",  ref configuration.retr_address[0]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress2",  ref configuration.retr_address[1]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress3",  ref configuration.retr_address[2]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress4",  ref configuration.retr_address[3]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress5",  ref configuration.retr_address[4]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress6",  ref configuration.retr_address[5]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress7",  ref configuration.retr_address[6]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress8",  ref configuration.retr_address[7]);
                LoadFromXmlNode(@"/Config/NetWorkSetting/RetransGroup",  ref configuration.group_address);
                //Настройки интерфейса
                LoadFromXmlNode(@"/Config/InterfaceSetting/DisplayXsize",  ref configuration.x_symb_cnt);
                // The display size is stored in configuration only. It reaches x_symb_cnt and
                // y_symb_cnt when the Work item starts a session.
                LoadFromXmlNode(@"/Config/InterfaceSetting/DisplayYsize",  ref configuration.y_symb_cnt);
                LoadFromXmlNode(@"/Config/InterfaceSetting/ScreenEncoding",  ref configuration.screen_encoding);
            }
        }



        /// <summary>
        /// сохранение положения консоли
        /// </summary>
        private void SaveLocation() {
            //Положение консоли
            int x_coord = this.Left;
            // Rewrites only the two position elements, then saves the whole document, so any
            // values already changed in xmlfile are written out too.
            SaveToXmlNode(@"/Config/Location/X", ref x_coord);
            x_coord = this.Top;
            SaveToXmlNode(@"/Config/Location/Y", ref x_coord);
            // Overwrites setting_path. This is called from Form1_FormClosed unless the window is
            // minimized.
            xmlfile.Save(setting_path);
        }
        /// <summary>
        /// сохранение конфигурации изменяемых настроек
        /// </summary>
        private void SaveConfiguration() {
            //Положение консоли
            int x_coord = this.Left;
            // Mirrors the load branch of LoadConfiguration path for path. Any setting that has no
            // element in the file is silently dropped, as SaveToXmlNode allows.
            SaveToXmlNode(@"/Config/Location/X", ref x_coord);
            x_coord = this.Top;
            SaveToXmlNode(@"/Config/Location/Y", ref x_coord);

            //Настройки соединения
            SaveToXmlNode(@"/Config/ConnectionSettings/Port", ref configuration.port_name);
            SaveToXmlNode(@"/Config/ConnectionSettings/Baudrate", ref configuration.baudrate);
            SaveToXmlNode(@"/Config/ConnectionSettings/HalfDuplex", ref configuration.half_duplex);
            SaveToXmlNode(@"/Config/ConnectionSettings/IP_Port", ref configuration.ip_port);
            SaveToXmlNode(@"/Config/ConnectionSettings/TCP_IP_Usage", ref configuration.use_TCPIP_connection);
            SaveToXmlNode(@"/Config/ConnectionSettings/Period", ref configuration.period);
            //Настройки работы в сети
            SaveToXmlNode(@"/Config/NetWorkSetting/RemoteExchange", ref configuration.remote_exchange);
            SaveToXmlNode(@"/Config/NetWorkSetting/LocalAddr", ref configuration.local_address);
            SaveToXmlNode(@"/Config/NetWorkSetting/RemoteAddr", ref configuration.remote_address);
                
            SaveToXmlNode(@"/Config/NetWorkSetting/ChannelsService", ref configuration.serv_channels);
            SaveToXmlNode(@"/Config/NetWorkSetting/ChannelNum", ref configuration.channel);
                
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransService", ref configuration.serv_retrans);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransType", ref configuration.type_retrans);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransNum", ref configuration.num_addresses);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress1", ref configuration.retr_address[0]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress2", ref configuration.retr_address[1]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress3", ref configuration.retr_address[2]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress4", ref configuration.retr_address[3]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress5", ref configuration.retr_address[4]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress6", ref configuration.retr_address[5]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress7", ref configuration.retr_address[6]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransAddresses/RetransAddress8", ref configuration.retr_address[7]);
            SaveToXmlNode(@"/Config/NetWorkSetting/RetransGroup", ref configuration.group_address);
            //Настройки интерфейса
            SaveToXmlNode(@"/Config/InterfaceSetting/DisplayXsize", ref configuration.x_symb_cnt);
            SaveToXmlNode(@"/Config/InterfaceSetting/DisplayYsize", ref configuration.y_symb_cnt);
            SaveToXmlNode(@"/Config/InterfaceSetting/ScreenEncoding", ref configuration.screen_encoding);
            // Only called after the Config dialog returns OK, so cancelling the dialog writes
            // nothing to disk.
            xmlfile.Save(setting_path);
        }


        private delegate void RefreshPictureBoxDelegate();
        /// <summary>
        /// Repaints pictureBox1 on the UI thread. From any other thread it posts itself with
        /// BeginInvoke and returns at once, without waiting for the repaint.
        /// </summary>
        private void RefreshPictureBox() {
            if (!this.InvokeRequired) {
                this.pictureBox1.Refresh();
            }
            else {
                RefreshPictureBoxDelegate d = new RefreshPictureBoxDelegate(RefreshPictureBox);
                this.BeginInvoke(d);
            }
        }
        private delegate void SetNewScreenSizeDelegate(int x_symb_cnt_, int y_symb_cnt_);
        /// <summary>
        /// Sets the grid size and repaints on the UI thread, re-posting itself through BeginInvoke
        /// with the same arguments when called from another thread.
        /// </summary>
        private void SetNewScreenSize(int x_symb_cnt_, int y_symb_cnt_) {
            if (!this.InvokeRequired) {
                this.x_symb_cnt = x_symb_cnt_;
                this.y_symb_cnt = y_symb_cnt_;
                this.pictureBox1.Refresh();
            }
            else {
                SetNewScreenSizeDelegate d = new SetNewScreenSizeDelegate(SetNewScreenSize);
                this.BeginInvoke(d, new object[] { x_symb_cnt_, y_symb_cnt_});
            }
        }
        private delegate void CreateNewFormatScreenDelegate(int symb_cnt_, byte[] text_, byte[] attr_);
        /// <summary>
        /// Handler path for RefreshDisplayEvent. It decodes the screen bytes, splits them into
        /// rows, keeps one attribute bit per character, and switches the display into formatted
        /// mode.
        /// </summary>
        private void CreateNewFormatScreen(int symb_cnt_, byte[] text_, byte[] attr_) {
            if (!this.InvokeRequired) {
                // A count of zero or less leaves the previous screen unchanged, including its
                // text, its attributes and its mode.
                if (symb_cnt_>0) {
                    // заполнение текста для передачи
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(configuration.screen_encoding);
                    // Decodes only the first symb_cnt_ bytes. With a one-byte-per-character
                    // encoding, byte k, character k and attribute bit k all describe the same
                    // display cell.
                    this.text_img = enc.GetString(text_, 0, symb_cnt_);
                    // Inserts a newline after every x_symb_cnt characters. For example, with a
                    // width of 16 and 32 characters, a newline goes in at index 16, the length
                    // becomes 33, and the loop stops at i = 33 with no trailing newline.
                    int i = this.x_symb_cnt;
                    while (i < this.text_img.Length) {
                        this.text_img = text_img.Insert(i, "\n");
                        i += 1 + this.x_symb_cnt;
                    }

                    // заполнение формата для передачи
                    this.attr_img = new BitArray(attr_);
                    // Two attribute bytes give 16 bits. With symb_cnt_ = 10, the array is cut to
                    // 10, so bits beyond the text are never used; a shorter array is left as it
                    // is, and painting stops at its end.
                    if (this.attr_img.Length > symb_cnt_) {
                        this.attr_img.Length = symb_cnt_;
                    }
                    // Set last, after attr_img is ready, because the paint handler indexes
                    // attr_img whenever mode_img is true.
                    this.mode_img = true;
            
                    // принудительная перерисовка
                    this.pictureBox1.Refresh();
                }
            }
            else {
                CreateNewFormatScreenDelegate d = new CreateNewFormatScreenDelegate(CreateNewFormatScreen);
                this.BeginInvoke(d, new object[] {symb_cnt_, text_, attr_});
            }
        }
        private delegate void CreateNewMessageScreenDelegate(string text_, bool flash_);
        /// <summary>
        /// Shows plain text with no attributes. It is used for status messages and for clearing the
        /// screen, and text_ must not be null, because its Length is read below.
        /// </summary>
        private void CreateNewMessageScreen(string text_, bool flash_) {
            if (!this.InvokeRequired) {
                // заполнение текста для передачи
                this.text_img = text_;
                // i walks the growing string while j counts columns since the last line break. An
                // existing newline resets j, and a full row gets a newline inserted before the
                // character that would overflow it.
                int i = 0;
                int j = 0;
                while (i < text_img.Length) {
                    if (text_img[i] == '\n') {
                        j = 0;
                    }
                    else if (j >= x_symb_cnt) {
                        j = 0;
                        // Example with a width of 4 and "ABCDEF": at i = 4, j is 4, so a newline
                        // is inserted before 'E'. The next step moves past that newline and counts
                        // 'E' and 'F' as columns 1 and 2, giving "ABCD\nEF".
                        this.text_img = text_img.Insert(i, "\n");
                    }
                    else {
                        j++;
                    }
                    i++;
                }
            
                // формат не передается
                this.flash_img = flash_;
                // Tells the paint handler to ignore attr_img and to use flash_img instead.
                this.mode_img = false;
            
                // принудительная перерисовка
                this.pictureBox1.Refresh();
            }
            else {
                CreateNewMessageScreenDelegate d = new CreateNewMessageScreenDelegate(CreateNewMessageScreen);
                this.BeginInvoke(d, new object[] {text_, flash_});
            }
        }


        /// <summary>
        /// Builds the CALLARIO objects with placeholder COM1 settings and registers them with
        /// TinManager. It then calls UpdateTinetSettings, which is why LoadConfiguration must run
        /// before this in the constructor.
        /// </summary>
        private void InitializeTinet() {
            use_TCPIP_connection = false;
            remote_exchange = false;
            serv_channels = false;
            serv_retrans = false;

            // The manager is created before the other objects are added to it in the sequence
            // below.
            TinManager = new CALLARIO.Manager();
            // создание соединения с СПД
            TinComChannel = new CALLARIO.ComChannel(CALLARIO.Channel.Index.COM1, "COM1", 19200);

            // создание службы шлюзования каналов
            TinGatewayService = new CALLARIO.MultichannelGatewayService();

            // создание службы каналов
            TinChannelService = new CALLARIO.ChannelService();

            // создание службы транкинга
            TinRetransService = new CALLARIO.RetransService();

            // создание внешнего устройства
            TinExternalConsoleTask = new CALLARIO.ExternalConsoleTask(CALLARIO.Channel.Index.COM1);


            // добавление запросов к менеджеру
            TinManager.Add(TinComChannel);
            TinManager.Add(TinGatewayService);
            TinManager.Add(TinChannelService);
            TinManager.Add(TinRetransService);
            TinManager.Add(TinExternalConsoleTask);

            // установка обработчиков событий
            TinExternalConsoleTask.ConnectingEvent += this.ConnectingDisplay;
            // These handlers may be raised off the UI thread; both route through CreateNew*
            // methods that check InvokeRequired before touching the form.
            TinExternalConsoleTask.RefreshDisplayEvent += this.RefreshDisplay;

            // установка конфигурации устройства
            UpdateTinetSettings();
        }
        /// <summary>
        /// Copies configuration into the working flags and into the CALLARIO objects. It is called
        /// at start-up and after the Config dialog returns OK; the Config item is disabled during a
        /// session, so settings are applied only while stopped.
        /// </summary>
        private void UpdateTinetSettings() {
            use_TCPIP_connection = configuration.use_TCPIP_connection;
            remote_exchange = configuration.remote_exchange;
            // Example: with remote_exchange false, both serv_channels and serv_retrans end up
            // false, even when their stored flags are true.
            serv_channels = configuration.serv_channels && remote_exchange;
            serv_retrans = configuration.serv_retrans && remote_exchange;

            if (TinComChannel != null) {
                TinComChannel.PortName = configuration.port_name;
                TinComChannel.BaudRate = (int)configuration.baudrate;
                TinComChannel.RS485Mode = configuration.half_duplex;
            }
            if (TinManager!=null) {
                TinManager.SelfAddress = configuration.local_address;
            }
            if (TinExternalConsoleTask!=null) {
                TinExternalConsoleTask.AgentAddress = configuration.remote_address;

                TinExternalConsoleTask.UseAddress = remote_exchange;

                TinExternalConsoleTask.ExchangePeriod = (int)configuration.period;

                // With TCP/IP selected, WorkChannel is left as it was and is not reassigned here.
                if (!use_TCPIP_connection) {
                    TinExternalConsoleTask.WorkChannel = CALLARIO.Channel.Index.COM1;
                }
                
                // Cleared first, so that turning channels off in the dialog removes any earlier
                // channel setting from the task.
                TinExternalConsoleTask.ChannelsInfo = null;
                if (serv_channels) {
                    CALLARIO.CHANNELSINFO.CHANNELS_MASK num_mask = 
                        new CALLARIO.CHANNELSINFO.CHANNELS_MASK((int)configuration.channel);
                    TinExternalConsoleTask.ChannelsInfo = 
                        new CALLARIO.CHANNELSINFO(num_mask, "");
                }

                // Also cleared first. A retransmission type that matches none of the cases below
                // leaves it null.
                TinExternalConsoleTask.RetranslationInfo = null;
                if (serv_retrans) {
                    // The stored number is cast straight to the enum, so it must hold one of the
                    // RetranslationType values to select a case below.
                    CALLARIO.RetranslationType r_type = 
                        (CALLARIO.RetranslationType)(configuration.type_retrans);
                    CALLARIO.RETRANSLATIONINFO retr_info = new CALLARIO.RETRANSLATIONINFO(r_type);
                    retr_info.use_repeats = false;
                    switch (r_type) {
                        // Common retransmission carries no addresses.
                        case CALLARIO.RetranslationType.Common: {
                            TinExternalConsoleTask.RetranslationInfo = retr_info;
                            break;
                        }
                        // Group retransmission carries the single group address.
                        case CALLARIO.RetranslationType.Group: {
                            retr_info.AddRetrAddr(configuration.group_address);
                            TinExternalConsoleTask.RetranslationInfo = retr_info;
                            break;
                        }
                        // Uses the first num_addresses entries of retr_address. With zero
                        // addresses, RetranslationInfo stays null, and a count larger than the
                        // array would index past its end.
                        case CALLARIO.RetranslationType.Old:
                        case CALLARIO.RetranslationType.Priority: {
                            if (configuration.num_addresses>0) {
                                for (int i=0; i<configuration.num_addresses; i++) {
                                    retr_info.AddRetrAddr(configuration.retr_address[i]);
                                }
                                TinExternalConsoleTask.RetranslationInfo = retr_info;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings a session up in order: clear the display, connect the serial channel, enable the
        /// gateway for remote exchange, then start the console task. It returns true only when the
        /// task starts, and otherwise tears down what it opened.
        /// </summary>
        private bool StartWork() {
            // инициализация дисплея
            CreateNewMessageScreen("", false);

            // подключение по линии связи
            bool connected_ok = false;
            // Only a successful Connect on the COM channel sets connected_ok; otherwise the method
            // skips the services and returns false.
            if (!use_TCPIP_connection) {
                if (TinComChannel!=null) {
                    connected_ok = TinComChannel.Connect();
                }
            }
            if (connected_ok) {
                // включение шлюза
                if (remote_exchange) {
                    if (TinGatewayService!=null) {
                        // Enables the gateway on the COM1 mask as MASTER only when remote exchange
                        // is on.
                        TinGatewayService.EnableChannels(CALLARIO.Channel.Mask.COM1,
                                                         CALLARIO.MultichannelGatewayService.ServType.MASTER);
                    }
                }
                // запуск опроса
                if (TinExternalConsoleTask!=null) {
                    // On success, everything is left running and working_flag is set by the
                    // caller.
                    if (TinExternalConsoleTask.Start()) {
                        return true;
                    }
                }
                // аварийное завершение
                if (TinGatewayService!=null) {
                    // Rollback after Start fails. The gateway channels are disabled even if they
                    // were not enabled above, and then the serial link is closed.
                    TinGatewayService.DisableChannels(CALLARIO.Channel.Mask.COM1);
                }
                if (!use_TCPIP_connection) {
                    if (TinComChannel!=null) {
                        TinComChannel.Disconnect();
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Shuts a session down in the reverse of StartWork's order: stop the task, disable the
        /// gateway, disconnect COM1, then blank the display.
        /// </summary>
        private void StopWork() {
            // аварийное завершение
            if (TinExternalConsoleTask!=null) {
                TinExternalConsoleTask.Stop();
            }
            if (TinGatewayService!=null) {
                TinGatewayService.DisableChannels(CALLARIO.Channel.Mask.COM1);
            }
            if (!use_TCPIP_connection) {
                if (TinComChannel!=null) {
                    TinComChannel.Disconnect();
                }
            }
            // деинициализация дисплея
            CreateNewMessageScreen("", false);
        }

        /// <summary>
        /// Shows a connecting or connected message, then sleeps on whichever thread raised the
        /// event for 500 or 300 ms. On the UI thread, Refresh has already painted the text; from
        /// another thread, it has only been queued.
        /// </summary>
        private void ConnectingDisplay(bool connect) {
            if (!connect) {
                CreateNewMessageScreen("Соединение...", false);
                Thread.Sleep(500);
            }
            else {
                CreateNewMessageScreen("Соединение\n   установлено", false);
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Forwards raw screen data from the console task; a count of zero or less leaves the
        /// display untouched.
        /// </summary>
        private void RefreshDisplay(int symb_cnt_, byte[] text_, byte[] attr_) {
            CreateNewFormatScreen(symb_cnt_, text_, attr_);
        }


        /// <summary>
        /// The order is required. The controls must exist before the display is sized and the
        /// captions are set, and the configuration must be loaded before InitializeTinet applies
        /// it.
        /// </summary>
        public Form1() {
            InitializeComponent();
            UserInitializeComponent();
            SetKeyboardLayout();
            LoadConfiguration();
            InitializeTinet();
            SetFocus();
            // A 400 ms blink phase gives a full on and off cycle every 800 ms. timer2 only gets
            // its interval here; the send helpers start it.
            timer1.Interval = 50*8;
            timer1.Start();
            timer2.Interval = 500;
        }


        /// <summary>
        /// размеры знакоместа шрифта
        /// </summary>
        private class FontSize {
            /// <summary>
            /// size holds the per-character advance and line height. extra_width and extra_height
            /// hold the padding that MeasureString adds once per measured string.
            /// </summary>
            public SizeF size;
            public float extra_width;
            public float extra_height;
            public float margin;

            public void Calculate(Graphics g, Font f) {
                // Measuring "11\n1" and subtracting one "1" cancels the padding. For example, "1"
                // measuring 20x27 and "11\n1" measuring 34x54 give a size of 14x27, extra_width 6
                // and extra_height 0.
                size = g.MeasureString("11\n1", f);
                SizeF single = g.MeasureString("1", f);
                size.Width -= single.Width;
                size.Height -= single.Height;
                extra_width = single.Width - size.Width;
                extra_height = single.Height - size.Height;
                margin = 2;
            }

            public FontSize(Graphics g, Font f) {
                Calculate(g, f);
            }
        }

        /// <summary>
        /// Width is columns times the character advance, plus two margins and the padding; height
        /// is rows times the line height plus padding. With the example sizes and a 16x2 grid, this
        /// gives 234 by 54, rounded up.
        /// </summary>
        private void SetPaintBoxSize(FontSize font_s, int x_symb_cnt_, int y_symb_cnt_) {
            pictureBox1.Width = (int)Math.Ceiling((double)(x_symb_cnt_ * font_s.size.Width + font_s.margin * 2 + font_s.extra_width));
            pictureBox1.Height = (int)Math.Ceiling((double)(y_symb_cnt_ * (font_s.size.Height + font_s.extra_height)));
        }
        /// <summary>
        /// Sizes the display with the same Courier 18 bold font that pictureBox1_Paint uses; the
        /// two fonts must stay identical for the size to fit the text.
        /// </summary>
        private void UserInitializeComponent() {
            Icon = Properties.Resources.Oko3;
            menuStrip1.BackgroundImage = this.BackgroundImage;

            Graphics g = this.pictureBox1.CreateGraphics();
            Font f = new Font("Courier", 18, FontStyle.Bold);
            FontSize font_s = new FontSize(g, f);
            SetPaintBoxSize(font_s, x_symb_cnt, y_symb_cnt);
            f.Dispose();
            g.Dispose();
        }

        
        /// <summary>
        /// Called at the end of every Click handler and after the dialogs, so focus does not rest
        /// on the clicked keypad button.
        /// </summary>
        private void SetFocus() {
            pictureBox1.Select();
        }
        
        /// <summary>
        /// Draws the themed button face in the given state over the button's whole client area. It
        /// serves both the Paint handler and the direct drawing below.
        /// </summary>
        private void PaintButton(Button button_, Graphics g_, PushButtonState state_) {
            ButtonRenderer.DrawButton(g_, button_.ClientRectangle, button_.Text, button_.Font, button_.Focused, state_);
        }
        /// <summary>
        /// Draws straight onto the button's window outside a Paint event. The pressed look lasts
        /// only until the next normal repaint or until PopAllButtons draws it back to normal.
        /// </summary>
        private void DrawButton(Button button_, PushButtonState state_) {
            using (Graphics g = Graphics.FromHwnd(button_.Handle)) {
                PaintButton(button_, g, state_);
            }
        }
        /// <summary>
        /// Unlatches shift first if it is latched, so the Click handler sends the plain code. For
        /// example, typing '1' with shift latched flips the flag off, with no code sent, and then
        /// button1 sends KEY_1.
        /// </summary>
        private void PushSimpleButton(Button button_) {
            if (shift_keep_flag) {
                buttonShift.PerformClick();
            }
            button_.PerformClick();
            DrawButton(button_, PushButtonState.Pressed);
        }
        /// <summary>
        /// Latches shift first if needed, which sends KEY_REG through buttonShift_Click. For
        /// example, typing 'A' unlatched sends KEY_REG and then KEY_A; if shift is already latched,
        /// only KEY_A is sent.
        /// </summary>
        private void PushShiftedButton(Button button_) {
            if (!shift_keep_flag) {
                buttonShift.PerformClick();
            }
            button_.PerformClick();
            DrawButton(buttonShift, PushButtonState.Pressed);
            DrawButton(button_, PushButtonState.Pressed);
        }
        /// <summary>
        /// Runs on every key release. It unlatches shift, which sends no code, and redraws every
        /// keypad button in its normal state.
        /// </summary>
        private void PopAllButtons() {
            if (shift_keep_flag) {
                buttonShift.PerformClick();
            }
            DrawButton(buttonShift, PushButtonState.Normal);
            DrawButton(button1, PushButtonState.Normal);
            DrawButton(button2, PushButtonState.Normal);
            DrawButton(button3, PushButtonState.Normal);
            DrawButton(button4, PushButtonState.Normal);
            DrawButton(button5, PushButtonState.Normal);
            DrawButton(button6, PushButtonState.Normal);
            DrawButton(button7, PushButtonState.Normal);
            DrawButton(button8, PushButtonState.Normal);
            DrawButton(button9, PushButtonState.Normal);
            DrawButton(button0, PushButtonState.Normal);
            DrawButton(buttonMinus, PushButtonState.Normal);
            DrawButton(buttonDot, PushButtonState.Normal);
            DrawButton(buttonUp, PushButtonState.Normal);
            DrawButton(buttonDown, PushButtonState.Normal);
            DrawButton(buttonLeft, PushButtonState.Normal);
            DrawButton(buttonRight, PushButtonState.Normal);
            DrawButton(buttonDel, PushButtonState.Normal);
            DrawButton(buttonCancel, PushButtonState.Normal);
            DrawButton(buttonEnter, PushButtonState.Normal);
        }


        /// <summary>
        /// Encodes only the first character of src with the configured screen encoding and sends
        /// the first resulting byte along with the key code.
        /// </summary>
        private void SendKeyCodeToBuffer(byte code, char[] src) {
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(configuration.screen_encoding);
            byte[] val = enc.GetBytes(src, 0, 1);
            TinExternalConsoleTask.SendKey(code, val[0]);
        }
        /// <summary>
        /// Shows the character in label1 for feedback; timer2 then clears the label and stops
        /// itself.
        /// </summary>
        private void SendSymbolToBuffer(byte code, char symb) {
            label1.Text = symb.ToString();
            timer2.Start();
            char[] val = new char[] {symb};
            SendKeyCodeToBuffer(code, val);
        }
        /// <summary>
        /// For control keys, label1 shows the key's name, and a space is sent as the character
        /// byte.
        /// </summary>
        private void SendControlToBuffer(byte code, string name) {
            label1.Text = name;
            timer2.Start();
            char[] val = new char[] {' '};
            SendKeyCodeToBuffer(code, val);
        }
        /// <summary>
        /// Changes captions only. The code actually sent is chosen separately in each Click handler
        /// from shift_keep_flag, so the two must be kept in step. The arrow, Enter and Shift
        /// captions are not changed.
        /// </summary>
        private void SetKeyboardLayout() {
            if (!shift_keep_flag) {
                button1.Text = "1";
                button2.Text = "2";
                button3.Text = "3";
                button4.Text = "4";
                button5.Text = "5";
                button6.Text = "6";
                button7.Text = "7";
                button8.Text = "8";
                button9.Text = "9";
                button0.Text = "0";
                buttonMinus.Text = "-";
                buttonDot.Text = ".";
                buttonCancel.Text = "Отмена";
                buttonDel.Text = "Удаление";
            }
            else {
                button1.Text = "A";
                button2.Text = "B";
                button3.Text = "C";
                button4.Text = "D";
                button5.Text = "E";
                button6.Text = "F";
                button7.Text = "%";
                button8.Text = "#";
                button9.Text = "@";
                button0.Text = "*";
                buttonMinus.Text = "+";
                buttonDot.Text = ",";
                buttonCancel.Text = "Выход";
                buttonDel.Text = "Забой";
            }
        }

        
        /// <summary>
        /// Stops a running session so the port and services are released, then saves the position.
        /// A minimized window reports an off-screen position, so the position is not saved in that
        /// state.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e) {
            if (working_flag) {
                StopWork();
                working_flag = false;
            }
            if (WindowState!=FormWindowState.Minimized) {
                SaveLocation();
            }
        }
        private void Form1_Paint(object sender, PaintEventArgs e) {
        }
        
        

        /// <summary>
        /// Timer который определяет фазу мерцания
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e) {
            // The toggle alone changes nothing on screen; the repaint below is what makes the
            // blink visible.
            flash_phase = !flash_phase;

            // принудительная перерисовка
            this.RefreshPictureBox();
        }
        /// <summary>
        /// Очистка метки после нажатия
        /// </summary>
        private void timer2_Tick(object sender, System.EventArgs e) {
            // One-shot behaviour: the feedback label is cleared and the timer stops until the next
            // key is sent.
            this.label1.Text = "" ;
            this.timer2.Stop() ;
        }

        /// <summary>
        /// Rebuilds the font and measurements on every paint and resizes the box from the current
        /// grid, so a new size applied when a session starts shows at the next repaint.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e) {
            Font f = new Font("Courier", 18, FontStyle.Bold);
            SolidBrush brush = new SolidBrush(Color.Black);
            StringFormat format = new StringFormat();
            format.FormatFlags = StringFormatFlags.NoWrap;
            
            FontSize font_s = new FontSize(e.Graphics, f);
            SetPaintBoxSize(font_s, x_symb_cnt, y_symb_cnt);
            // Captured after the resize, so drawing uses the updated client area.
            RectangleF rect = this.pictureBox1.ClientRectangle;
            e.Graphics.Clear(Color.White);
            if (this.text_img != null) {
                // When flash_phase is false, plain text is drawn with no highlight. The blink and
                // highlight effects below appear only in the other phase, so both alternate every
                // 400 ms.
                if (!flash_phase) { // очищаем экран в фазе мерцания
                    // вывод текста стандартного цвета
                    e.Graphics.DrawString(text_img, f, brush, rect, format);
                }
                else {
                    // Message mode: a flashing message is skipped in this phase, so it shows for
                    // 400 ms and is blank for 400 ms.
                    if (this.mode_img == false) { // без формата
                        // при необходимости мерцаем
                        if (this.flash_img == false) {
                            e.Graphics.DrawString(text_img, f, brush, rect, format);
                        }
                    }
                    else {
                        // Formatted mode: the text is always drawn, and highlighted cells appear
                        // inverted only in this phase, so they blink while the rest stays steady.
                        e.Graphics.DrawString(text_img, f, brush, rect, format);
                        // Groups runs of consecutive highlighted cells in each row into single
                        // rectangles, so each run is filled and redrawn once.
                        List<RectangleF> regions = new List<RectangleF>();
                        RectangleF reg = new RectangleF();
                        bool in_reg = false;
                        int n = 0;
                        for (int i=0; i<this.y_symb_cnt; i++) {
                            for (int j=0; j<this.x_symb_cnt; j++) {
                                // Cell index in row-major order; for example, with a width of 16,
                                // row 1 column 3 is n = 19, matching attribute bit 19.
                                n = i*x_symb_cnt+j;
                                // Stops when the attribute bits run out. The check after the row
                                // then ends the outer loop too, and a run still open at that point
                                // is closed by the in_reg check first.
                                if (n>=this.attr_img.Length) {
                                    break;
                                }
                                if (this.attr_img[n]) {
                                    if (!in_reg) {
                                        in_reg = true;
                                        // A run starts at column j, offset by the margin. For
                                        // example, with an advance of 14, a margin of 2 and j = 3,
                                        // it starts at x = 44 with width 16, and each further cell
                                        // adds 14.
                                        reg = new RectangleF(font_s.size.Width*j+rect.X+font_s.margin, font_s.size.Height*i+rect.Y,
                                                             font_s.size.Width+font_s.margin, font_s.size.Height);
                                    }
                                    else {
                                        reg.Width += font_s.size.Width;
                                    }
                                }
                                else if (in_reg) {
                                    // An unhighlighted cell ends the run in progress.
                                    in_reg = false;
                                    regions.Add(reg);
                                }
                            }
                            // Closes a run at the end of each row, so a rectangle never wraps onto
                            // the next line.
                            if (in_reg) {
                                in_reg =false;
                                regions.Add(reg);
                            }
                            if (n>=this.attr_img.Length) {
                                break;
                            }
                        }
                        // Each rectangle is inverted by filling it with the text colour and
                        // drawing the text again in white, the colour the display is cleared to,
                        // clipped to that rectangle.
                        foreach (RectangleF r in regions) {
                            e.Graphics.FillRectangle(brush, r);
                            e.Graphics.SetClip(r);
                            e.Graphics.DrawString(text_img, f, Brushes.White, rect, format);
                            // Restores the full clip so the next rectangle's fill, and any later
                            // drawing, are not limited to this region.
                            e.Graphics.ResetClip();
                        }
                    }
                }
            }

            // Only the objects created in this handler are disposed; Brushes.White is a shared
            // stock brush and is left alone.
            format.Dispose();
            f.Dispose();
            brush.Dispose();
        }
        /// <summary>
        /// Keeps the Shift button drawn pressed for as long as shift is latched. Unlike the
        /// DrawButton calls, this survives repaints.
        /// </summary>
        private void buttonShift_Paint(object sender, PaintEventArgs e) {
            if (shift_keep_flag) {
                PaintButton(buttonShift, e.Graphics, PushButtonState.Pressed);
            }
            else {
                PaintButton(buttonShift, e.Graphics, PushButtonState.Normal);
            }
        }

        
        /// <summary>
        /// Runs the form's own KeyDown, KeyPress and KeyUp handlers for every key message bound for
        /// a child control, then reports it handled, so the focused control never acts on keys
        /// itself.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m) {
            // настоящая обработка клавиш
            ProcessKeyEventArgs(ref m);
            return true;
        }
        /// <summary>
        /// Handles non-character keys. Shift latches the on-screen Shift, and the other keys click
        /// the matching button, shifted when Shift is held; Page Up, Page Down, Home, End and
        /// Backspace are always the shifted meanings of Up, Down, Left, Right and Delete.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode)
            {
                case Keys.ShiftKey: {
                    if (!shift_keep_flag) {
                        buttonShift.PerformClick();
                    }
                    // The pressed look stays until a key release calls PopAllButtons. For example,
                    // holding Shift and pressing Left sends KEY_HOME with no second KEY_REG,
                    // because shift is already latched.
                    DrawButton(buttonShift, PushButtonState.Pressed);
                    break;
                }
                case Keys.Enter: {
                    if (e.Shift) {
                        PushShiftedButton(buttonEnter);
                    }
                    else {
                        PushSimpleButton(buttonEnter);
                    }
                    break;
                }
                case Keys.Escape: {
                    if (e.Shift) {
                        PushShiftedButton(buttonCancel);
                    }
                    else {
                        PushSimpleButton(buttonCancel);
                    }
                    break;
                }
                case Keys.PageUp: {
                    PushShiftedButton(buttonUp);
                    break;
                }
                case Keys.PageDown: {
                    PushShiftedButton(buttonDown);
                    break;
                }
                case Keys.Home: {
                    PushShiftedButton(buttonLeft);
                    break;
                }
                case Keys.End: {
                    PushShiftedButton(buttonRight);
                    break;
                }
                case Keys.Left: {
                    if (e.Shift) {
                        PushShiftedButton(buttonLeft);
                    }
                    else {
                        PushSimpleButton(buttonLeft);
                    }
                    break;
                }
                case Keys.Right: {
                    if (e.Shift) {
                        PushShiftedButton(buttonRight);
                    }
                    else {
                        PushSimpleButton(buttonRight);
                    }
                    break;
                }
                case Keys.Up: {
                    if (e.Shift) {
                        PushShiftedButton(buttonUp);
                    }
                    else {
                        PushSimpleButton(buttonUp);
                    }
                    break;
                }
                case Keys.Down: {
                    if (e.Shift) {
                        PushShiftedButton(buttonDown);
                    }
                    else {
                        PushSimpleButton(buttonDown);
                    }
                    break;
                }
                case Keys.Delete: {
                    if (e.Shift) {
                        PushShiftedButton(buttonDel);
                    }
                    else {
                        PushSimpleButton(buttonDel);
                    }
                    break;
                }
                case Keys.Back: {
                    PushShiftedButton(buttonDel);
                    break;
                }
            }
            // Marks every key as handled, including keys with no case here; digits and letters are
            // acted on in KeyPress instead.
            e.Handled = true;
        }
        /// <summary>
        /// Handles character keys. Digits, '-' and '.' press their buttons plainly, their shifted
        /// symbols press the same buttons shifted, and any other printable character is sent as a
        /// CHAR code with the character itself.
        /// </summary>
        private void Form1_KeyPress(object sender, KeyPressEventArgs e) {
            // Character codes below 32, such as Enter (13), Escape (27) and Backspace (8), are
            // already handled in KeyDown, and 127 is excluded as well, so none of them is sent a
            // second time as a character.
            if (e.KeyChar>=(char)32 && e.KeyChar!=(char)127) {
                switch (e.KeyChar) {
                    case '1': {
                        PushSimpleButton(button1);
                        break;
                    }
                    case '2': {
                        PushSimpleButton(button2);
                        break;
                    }
                    case '3': {
                        PushSimpleButton(button3);
                        break;
                    }
                    case '4': {
                        PushSimpleButton(button4);
                        break;
                    }
                    case '5': {
                        PushSimpleButton(button5);
                        break;
                    }
                    case '6': {
                        PushSimpleButton(button6);
                        break;
                    }
                    case '7': {
                        PushSimpleButton(button7);
                        break;
                    }
                    case '8': {
                        PushSimpleButton(button8);
                        break;
                    }
                    case '9': {
                        PushSimpleButton(button9);
                        break;
                    }
                    case '0': {
                        PushSimpleButton(button0);
                        break;
                    }
                    case '-': {
                        PushSimpleButton(buttonMinus);
                        break;
                    }
                    case '.': {
                        PushSimpleButton(buttonDot);
                        break;
                    }
                    // Only the capitals A to F map to keypad buttons; a lowercase 'a' falls to the
                    // default branch and is sent as a CHAR code.
                    case 'A': {
                        PushShiftedButton(button1);
                        break;
                    }
                    case 'B': {
                        PushShiftedButton(button2);
                        break;
                    }
                    case 'C': {
                        PushShiftedButton(button3);
                        break;
                    }
                    case 'D': {
                        PushShiftedButton(button4);
                        break;
                    }
                    case 'E': {
                        PushShiftedButton(button5);
                        break;
                    }
                    case 'F': {
                        PushShiftedButton(button6);
                        break;
                    }
                    case '%': {
                        PushShiftedButton(button7);
                        break;
                    }
                    case '#': {
                        PushShiftedButton(button8);
                        break;
                    }
                    case '@': {
                        PushShiftedButton(button9);
                        break;
                    }
                    case '*': {
                        PushShiftedButton(button0);
                        break;
                    }
                    case '+': {
                        PushShiftedButton(buttonMinus);
                        break;
                    }
                    case ',': {
                        PushShiftedButton(buttonDot);
                        break;
                    }
                    // Space has no keypad button; it is sent as a CHAR code, with "Space" shown in
                    // the feedback label.
                    case ' ': {
                        SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.CHAR, "Space");
                        break;
                    }
                    // Any other printable character, Cyrillic included, goes out as a CHAR code
                    // whose byte comes from the configured screen encoding.
                    default: {
                        SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.CHAR, e.KeyChar);
                        break;
                    }
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Any key release unlatches shift. For example, holding Shift and typing "AB" sends
        /// KEY_REG, KEY_A, then KEY_REG again and KEY_B, because releasing 'A' unlatched shift in
        /// between.
        /// </summary>
        private void Form1_KeyUp(object sender, KeyEventArgs e) {
            PopAllButtons();
        }
        


        /// <summary>
        /// All keypad Click handlers follow this pattern: the latched shift state picks the plain
        /// or shifted key code and its feedback character. The same handler serves mouse clicks and
        /// PerformClick calls from keyboard handling.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_1, '1');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_A, 'A');
            }
            this.SetFocus();
        }
        private void button2_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_2, '2');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_B, 'B');
            }
            this.SetFocus();
        }
        private void button3_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_3, '3');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_C, 'C');
            }
            this.SetFocus();
        }
        private void button4_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_4, '4');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_D, 'D');
            }
            this.SetFocus();
        }
        private void button5_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_5, '5');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_E, 'E');
            }
            this.SetFocus();
        }
        private void button6_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_6, '6');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_F, 'F');
            }
            this.SetFocus();
        }
        private void button7_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_7, '7');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_PERCENT, '%');
            }
            this.SetFocus();
        }
        private void button8_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_8, '8');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_HASH, '#');
            }
            this.SetFocus();
        }
        private void button9_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_9, '9');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_AT, '@');
            }
            this.SetFocus();
        }
        private void button0_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_0, '0');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_ASTERISK, '*');
            }
            this.SetFocus();
        }
        private void buttonMinus_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_MINUS, '-');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_PLUS, '+');
            }
            this.SetFocus();
        }
        private void buttonDot_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_DOT, '.');
            }
            else {
                this.SendSymbolToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_COMMA, ',');
            }
            this.SetFocus();
        }
        /// <summary>
        /// The navigation, edit and Enter handlers use SendControlToBuffer, so label1 shows a key
        /// name and the character byte is a space.
        /// </summary>
        private void buttonUp_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_UP, "Up");
            }
            else {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_PAGE_UP, "Pg Up");
            }
            this.SetFocus();
        }
        private void buttonDown_Click(object sender, EventArgs e) {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_DOWN, "Down");
            }
            else {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_PAGE_DOWN, "Pg Dn");
            }
            this.SetFocus();
        }
        private void buttonLeft_Click(object sender, EventArgs e)
        {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_LEFT, "Left");
            }
            else {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_HOME, "Home");
            }
            this.SetFocus();
        }
        private void buttonRight_Click(object sender, EventArgs e)
        {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_RIGHT, "Right");
            }
            else {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_END, "End");
            }
            this.SetFocus();
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_CANCEL, "Cancel");
            }
            else {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_RESET, "Reset");
            }
            this.SetFocus();
        }
        private void buttonEnter_Click(object sender, EventArgs e)
        {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_ENTER, "Enter");
            }
            else {
                // Shifted Enter sends its own code, but the feedback label reads "Enter" in both
                // cases.
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_REG_ENTER, "Enter");
            }
            this.SetFocus();
        }
        private void buttonDel_Click(object sender, EventArgs e)
        {
            if (!shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_DELETE, "Delete");
            }
            else {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_BACKSPACE, "Backsp");
            }
            this.SetFocus();
        }
        /// <summary>
        /// Latching sends KEY_REG to the device, while unlatching sends nothing. Either way the
        /// captions are redrawn for the new state.
        /// </summary>
        private void buttonShift_Click(object sender, EventArgs e) {
            shift_keep_flag = !shift_keep_flag;
            if (shift_keep_flag) {
                this.SendControlToBuffer(CALLARIO.ExternalConsoleTask.KEY_CODE.KEY_REG, "Shift");
            }
            SetKeyboardLayout();
            this.SetFocus();
        }


        /// <summary>
        /// Toggles a session. Starting disables Config, so settings cannot change underneath a
        /// running session, and on failure the menu and Config item are restored and an error box
        /// is shown.
        /// </summary>
        private void buttonWork_Click(object sender, EventArgs e) {
            if (!working_flag) {
                this.buttonWork.Text = "Стоп";
                this.buttonConfig.Enabled = false;

                // Applies the configured display size before StartWork clears the screen, so
                // wrapping and the repaint use the new grid.
                this.x_symb_cnt = configuration.x_symb_cnt;
                this.y_symb_cnt = configuration.y_symb_cnt;
                
                if (StartWork()) {
                    working_flag = true;
                }
                else {
                    this.buttonWork.Text = "Работа";
                    this.buttonConfig.Enabled = true;
                    MessageBox.Show(this, "Не могу открыть порт с указанными параметрами",
                                    "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else {
                StopWork();
                this.buttonWork.Text = "Работа";
                this.buttonConfig.Enabled = true;
                working_flag = false;
            }
            this.SetFocus();
        }
        private void buttonConfig_Click(object sender, EventArgs e) {
            // Opens the settings dialog modally on the shared configuration. Only an OK result
            // writes the file and pushes the values into the CALLARIO objects; the display size
            // still waits for the next Work start.
            config_form = new Config(ref this.configuration);
            if (config_form.ShowDialog(this) == DialogResult.OK) {
                SaveConfiguration();
                UpdateTinetSettings();
            }
            this.SetFocus();
        }
        private void buttonContent_Click(object sender, EventArgs e) {
            try {
                // Any exception from opening the help file, such as a missing file, is caught and
                // reported with a message box rather than propagated.
                Help.ShowHelp(this, help_path);
            }
            catch (Exception) {
                MessageBox.Show(this, "Справка не найдена", "Ошибка",
                         MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void buttonAbout_Click(object sender, EventArgs e) {
            // A new About box is created and shown modally on every click, and focus then returns
            // to the display.
            about_box = new AboutBox1();
            about_box.ShowDialog(this);
            this.SetFocus();
        }
	}
}
