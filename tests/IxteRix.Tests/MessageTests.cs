/*
 * Tests the message layer between processes: MessageAssembler and MessageAnalysiser turn commands
 * into text and back, and ProcessMessageManager receives MessageUnits from a copy-data struct
 * passed through HandleMessages. Post builds that struct in unmanaged memory as a sender would.
 * Receive waits for OnReceive, which fires on another thread, so the tests synchronize with events
 * and timeouts. Handlers that throw or block are checked not to stop later messages.
 */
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
            // Commands queue in the assembler; each GetData returns the next one in order, and
            // null once the queue is empty.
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

        /// <summary>
        /// Text that is not JSON, JSON without CommandType, and a CommandType with no known value
        /// all give UnknowCommand holding the original text.
        /// </summary>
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
        /// Builds the COPYDATASTRUCT from the unit as DealSendMessage does and hands HandleMessages the
        /// copy that Windows gives the receiver: cbData bytes, here followed by bytes that are no null.
        /// </summary>
        private static void Post(ProcessMessageManager manager, int msg, MessageUnit unit)
        {
            IntPtr ansi = Marshal.StringToHGlobalAnsi(unit.GetMsg());
            // Eight bytes beyond cbData: all but the last are set to 'X', so no terminator sits
            // where cbData ends and the receiver must stop at cbData; for example, Count 5 gives
            // 13 bytes, with 5 to 11 filled and 12 left zero.
            byte[] copy = new byte[unit.Count + 8];
            Marshal.Copy(ansi, copy, 0, (int)unit.Count);
            Marshal.FreeHGlobal(ansi);
            for (long i = unit.Count; i < copy.Length - 1; i++)
            {
                copy[i] = (byte)'X';
            }
            // dwData carries the MessageType as an integer, and cbData the byte count of the ANSI
            // text.
            COPYDATASTRUCT cds = new COPYDATASTRUCT
            {
                dwData = (IntPtr)(int)unit.MessageType,
                cbData = (int)unit.Count,
                lpData = Marshal.AllocHGlobal(copy.Length)
            };
            Marshal.Copy(copy, 0, cds.lpData, copy.Length);
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
            try
            {
                Marshal.StructureToPtr(cds, lParam, false);
                bool handled = true;
                // The window handle 9 is what the received unit reports as Target; HandleMessages
                // leaves handled false.
                manager.HandleMessages((IntPtr)9, msg, IntPtr.Zero, lParam, ref handled);
                Assert.False(handled);
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
                Marshal.FreeHGlobal(lParam);
            }
        }

        /// <summary>
        /// Posts one unit to a new manager and waits for OnReceive.
        /// </summary>
        private static MessageUnit Receive(int msg, MessageUnit unit)
        {
            ProcessMessageManager manager = new ProcessMessageManager();
            MessageUnit received = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            manager.OnReceive += (sender, e) => { received = e.MessageUnit; done.Set(); };
            Post(manager, msg, unit);
            // Message 74 is expected to arrive, so it gets a long wait; any other number is
            // expected to be ignored, so one second is enough before null is returned.
            done.Wait(TimeSpan.FromSeconds(msg == 74 ? 10 : 1));
            return received;
        }

        [Fact]
        public void CopyDataMessage_RaisesOnReceiveWithTextAndType()
        {
            MessageUnit unit = Receive(74, new MessageUnit("{\"CommandType\":1}", MessageType.Json));

            Assert.NotNull(unit);
            Assert.Equal("{\"CommandType\":1}", unit.Text);
            Assert.Equal(MessageType.Json, unit.MessageType);
            Assert.Equal((IntPtr)9, unit.Target);
            // Non-ASCII text goes through the ANSI conversion on both sides and must come back the
            // same.
            Assert.Equal("申报 abc", Receive(74, new MessageUnit("申报 abc")).Text);
        }

        [Fact]
        public void AHandlerThatThrows_DoesNotStopLaterMessages()
        {
            ProcessMessageManager manager = new ProcessMessageManager();
            ManualResetEventSlim done = new ManualResetEventSlim();
            int calls = 0;
            manager.OnReceive += (sender, e) =>
            {
                if (Interlocked.Increment(ref calls) == 1)
                {
                    throw new InvalidOperationException(e.MessageUnit.Text);
                }
                done.Set();
            };

            Post(manager, 74, new MessageUnit("first"));
            // Gives the first handler, the one that throws, time to run before the second message
            // is posted.
            Thread.Sleep(200);
            Post(manager, 74, new MessageUnit("second"));

            // The second call sets done only if the manager kept delivering after the first
            // handler's exception.
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AHandlerWaitingForTheUiThread_LetsItReceiveMeanwhile()
        {
            ProcessMessageManager manager = new ProcessMessageManager();
            ManualResetEventSlim started = new ManualResetEventSlim();
            ManualResetEventSlim uiFree = new ManualResetEventSlim();
            ManualResetEventSlim second = new ManualResetEventSlim();
            bool sawUi = false;
            int calls = 0;
            manager.OnReceive += (sender, e) =>
            {
                if (Interlocked.Increment(ref calls) == 1)
                {
                    started.Set();
                    // The first handler blocks here, standing for a handler that waits on the UI
                    // thread, until the test releases it.
                    sawUi = uiFree.Wait(TimeSpan.FromSeconds(5));
                }
                else
                {
                    second.Set();
                }
            };

            Post(manager, 74, new MessageUnit("first"));
            Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
            // Posting the second message must return while the first handler is still blocked;
            // uiFree is set only after that, so if HandleMessages waited for the handler, the
            // handler's Wait would time out and sawUi would be false.
            Post(manager, 74, new MessageUnit("second"));
            uiFree.Set();

            Assert.True(second.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(sawUi);
        }

        [Fact]
        public void OtherMessageNumbers_ArePassedOver()
        {
            Assert.Null(Receive(75, new MessageUnit("hello")));
        }

        [Fact]
        public void BinaryAndJsonUnits_GiveBackTheirContent()
        {
            byte[] bytes = { 0, 1, 2, 250, 255 };
            MessageUnit binary = Receive(74, new MessageUnit(bytes));
            // A binary unit keeps its bytes through the copy, including zero and values above 127,
            // and GetObject gives null for it.
            Assert.Equal(bytes, binary.Buffer);
            Assert.Null(binary.GetObject());

            MessageUnit json = new MessageUnit(new NotifyPayload { Title = "标题", Count = 2 }, MessageType.Json);
            NotifyPayload back = json.GetObject<NotifyPayload>();
            Assert.Equal("标题", back.Title);
            Assert.Equal(2, back.Count);
            // Building a Binary unit from an object throws Exception itself, since Assert.Throws
            // matches the exact type.
            Assert.Throws<Exception>(() => new MessageUnit(new object(), MessageType.Binary));
        }

        public class NotifyPayload
        {
            public string Title { get; set; }
            public int Count { get; set; }
        }
    }
}
