// The console side of the stack, built as Form1.InitializeTinet and UpdateTinetSettings build it,
// talking to the stand-in device (stubs/) through ComChannel's test mode.
// Usage: ConsoleExample.exe [--remote] [text]   each character of text is sent as a key.
using System;
using System.Text;
using System.Threading;
using CALLARIO;
using Stubs;

/// <summary>
/// Exit code is 0 only when a first screen arrives within 10 s and at least one more refresh
/// follows the keys; it is 1 in every other case, including a failed Attach.
/// </summary>
static class Program
{
    const ushort LocalAddress = 1;
    const ushort DeviceAddress = 10;

    static int Main(string[] args)
    {
        // With "--remote" as the first argument, the rest of the arguments become the keys. For
        // example, `--remote ab cd` gives remote = true and keys = "ab cd", so the space between
        // them is sent as a key too.
        bool remote = args.Length > 0 && args[0] == "--remote";
        string keys = string.Join(" ", args, remote ? 1 : 0, args.Length - (remote ? 1 : 0));
        // The same encoding turns the key text into bytes and turns the returned screen bytes back
        // into text.
        Encoding enc = Encoding.GetEncoding("Windows-1251");

        // Every object joins one Manager, which carries packets between them.
        Manager manager = new Manager();
        ComChannel channel = new ComChannel(Channel.Index.COM1, "COM1", 19200);
        MultichannelGatewayService gateway = new MultichannelGatewayService();
        ChannelService channels = new ChannelService();
        RetransService retrans = new RetransService();
        ExternalConsoleTask task = new ExternalConsoleTask(Channel.Index.COM1);
        manager.Add(channel);
        manager.Add(gateway);
        manager.Add(channels);
        manager.Add(retrans);
        manager.Add(task);

        manager.SelfAddress = (Address)LocalAddress;
        // Must equal the address given to the ConsoleDevice below, or the device's filter ignores
        // the requests.
        task.AgentAddress = (Address)DeviceAddress;
        task.UseAddress = remote;
        task.ExchangePeriod = ExternalConsoleTask.DefaultExchangePeriod;
        if (remote)
        {
            // In remote mode, requests carry an empty channel mask and a sequential retranslation
            // through addresses 2 and 3.
            task.ChannelsInfo = new CHANNELSINFO(new CHANNELSINFO.CHANNELS_MASK(0), "");
            RETRANSLATIONINFO retr_info = new RETRANSLATIONINFO(RetranslationType.Sequence);
            retr_info.AddRetrAddr((Address)(ushort)2);
            retr_info.AddRetrAddr((Address)(ushort)3);
            task.RetranslationInfo = retr_info;
        }

        ConsoleDevice device = new ConsoleDevice((Address)DeviceAddress);
        // The handler stores the text and then sets the flag, so Main reads screen only after
        // WaitOne has returned true.
        AutoResetEvent screen_flag = new AutoResetEvent(false);
        string screen = null;
        task.ConnectingEvent += delegate(bool connect) { System.Console.WriteLine("ConnectingEvent: " + connect); };
        task.RefreshDisplayEvent += delegate(int size, byte[] symbols, byte[] attributes)
        {
            // Only the first size bytes are decoded, and the attributes are ignored.
            screen = enc.GetString(symbols, 0, size);
            screen_flag.Set();
        };

        if (!device.Attach(channel))
            return 1;
        // In remote mode the gateway runs COM1 as MASTER, facing the device's SLAVE gateway.
        if (remote)
            gateway.EnableChannels(Channel.Mask.COM1, MultichannelGatewayService.ServType.MASTER);
        task.Start();

        int result = 1;
        if (screen_flag.WaitOne(10000))
        {
            Print("screen:", screen);
            foreach (byte symbol in enc.GetBytes(keys))
                task.SendKey(ExternalConsoleTask.KEY_CODE.CHAR, symbol);
            // a refresh may be in flight, and the keys may go in two batches
            for (int i = 0; i < 3 && screen_flag.WaitOne(10000); i++)
                result = 0;
            // Shows the last refresh received, which can predate some of the keys if a wait timed
            // out.
            Print("screen after keys:", screen);
        }

        task.Stop();
        gateway.DisableChannels(Channel.Mask.COM1);
        device.Detach(channel);
        return result;
    }

    /// <summary>
    /// The screen must hold at least Width * Height = 32 characters, because row r is the slice
    /// from r * 16 of length 16. For example, row 1 is characters 16 to 31.
    /// </summary>
    static void Print(string title, string screen)
    {
        System.Console.WriteLine(title);
        for (int row = 0; row < ConsoleDeviceTask.Height; row++)
            System.Console.WriteLine("|" + screen.Substring(row * ConsoleDeviceTask.Width, ConsoleDeviceTask.Width) + "|");
    }
}
