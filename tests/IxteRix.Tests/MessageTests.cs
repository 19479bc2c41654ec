using System;
using System.Runtime.InteropServices;
using System.Threading;
using IxteRix.Common;
using IxteRix.ProcessMessageManagement;
using Xunit;

namespace IxteRix.Tests
{
    public class MessageTests
    {
        [Fact]
        public void AssembledCommands_ComeBackFromAnalysiserWithTheirFields()
        {
            MessageAssembler assembler = new MessageAssembler();
            MessageAnalysiser analysiser = new MessageAnalysiser();
            assembler.AddNotice((CommandNotice)3, (IntPtr)42, "token");
            assembler.AddOperation((CommandOperation)7, (IntPtr)43, "open");

            NoticeCommand notice = Assert.IsType<NoticeCommand>(analysiser.AnalysisMessage(assembler.GetData()));
            Assert.Equal(MessageCommand.Notice, notice.CommandType);
            Assert.Equal((CommandNotice)3, notice.Notice);
            Assert.Equal((IntPtr)42, notice.Sender);
            Assert.Equal("token", notice.Msg);

            OperationCommand operation = Assert.IsType<OperationCommand>(analysiser.AnalysisMessage(assembler.GetData()));
            Assert.Equal((CommandOperation)7, operation.Operation);
            Assert.Equal("open", operation.Msg);
            Assert.Null(assembler.GetData());
        }

        [Theory]
        [InlineData("plain text")]
        [InlineData("{\"Msg\":\"no command type\"}")]
        [InlineData("{\"CommandType\":\"Nothing\"}")]
        public void TextThatIsNoCommand_GivesUnknowCommandHoldingIt(string text)
        {
            UnknowCommand command = Assert.IsType<UnknowCommand>(new MessageAnalysiser().AnalysisMessage(text));
            Assert.Equal(MessageCommand.Unknow, command.CommandType);
            Assert.Equal(text, command.Text);
        }

        /// <summary>
        /// Hands HandleMessages a WM_COPYDATA as another process would send it and waits for OnReceive.
        /// </summary>
        private static MessageUnit Receive(int msg, string text, MessageType type)
        {
            ProcessMessageManager manager = new ProcessMessageManager();
            MessageUnit received = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            manager.OnReceive += (sender, e) => { received = e.MessageUnit; done.Set(); };
            COPYDATASTRUCT cds = new COPYDATASTRUCT
            {
                dwData = (IntPtr)(int)type,
                cbData = text.Length,
                lpData = Marshal.StringToHGlobalAnsi(text)
            };
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
            try
            {
                Marshal.StructureToPtr(cds, lParam, false);
                bool handled = true;
                manager.HandleMessages((IntPtr)9, msg, IntPtr.Zero, lParam, ref handled);
                Assert.False(handled);
                done.Wait(TimeSpan.FromSeconds(msg == 74 ? 10 : 1));
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
                Marshal.FreeHGlobal(lParam);
            }
            return received;
        }

        [Fact]
        public void CopyDataMessage_RaisesOnReceiveWithTextAndType()
        {
            MessageUnit unit = Receive(74, "{\"CommandType\":1}", MessageType.Json);

            Assert.NotNull(unit);
            Assert.Equal("{\"CommandType\":1}", unit.Text);
            Assert.Equal(MessageType.Json, unit.MessageType);
            Assert.Equal((IntPtr)9, unit.Target);
        }

        [Fact]
        public void OtherMessageNumbers_ArePassedOver()
        {
            Assert.Null(Receive(75, "hello", MessageType.Text));
        }

        [Fact]
        public void BinaryAndJsonUnits_GiveBackTheirContent()
        {
            byte[] bytes = { 0, 1, 2, 250, 255 };
            MessageUnit binary = Receive(74, Convert.ToBase64String(bytes), MessageType.Binary);
            Assert.Equal(bytes, binary.Buffer);
            Assert.Null(binary.GetObject());

            MessageUnit json = new MessageUnit(new NotifyPayload { Title = "标题", Count = 2 }, MessageType.Json);
            NotifyPayload back = json.GetObject<NotifyPayload>();
            Assert.Equal("标题", back.Title);
            Assert.Equal(2, back.Count);
            Assert.Throws<Exception>(() => new MessageUnit(new object(), MessageType.Binary));
        }

        public class NotifyPayload
        {
            public string Title { get; set; }
            public int Count { get; set; }
        }
    }
}
