/*
 * Exercises the shared extension helpers: bit access on bytes, binary object serialization and its
 * failure results, null-tolerant event raising, recursive walks over controls, tree nodes and menu
 * items, and the form fader. The assembly attribute here turns off parallel runs for every test
 * class, so the classes that share the index directory, category store and log database never run
 * at the same time. Pump is a message-loop helper that other tests can use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garlebex.Share.Extensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ShareExtensionsTests
    {
        [Fact]
        public void BitsAndBitOperations()
        {
            // Bits lists bit 0 first: 0x05 is 00000101, so indexes 0 and 2 are One, and 0x80 sets
            // index 7.
            Assert.Equal(new[] { Bit.One, Bit.Zero, Bit.One, Bit.Zero, Bit.Zero, Bit.Zero, Bit.Zero, Bit.Zero }, ((byte)0x05).Bits());
            Assert.Equal(Bit.One, ((byte)0x80).Bits()[7]);
            byte b = 0x05;
            Assert.True(b.GetBit(2));
            Assert.False(b.GetBit(1));
            // Index 8 is past the last bit of a byte and reads as false rather than throwing.
            Assert.False(b.GetBit(8));
            // Each call returns a new value and leaves b at 0x05. Setting bit 1 gives 0x07,
            // clearing bit 2 gives 0x01, and flipping bit 3 gives 0x0D.
            Assert.Equal(0x07, b.SetBit(1));
            Assert.Equal(0x01, b.ClearBit(2));
            Assert.Equal(0x05, b.SetBit(2, true));
            Assert.Equal(0x04, b.SetBit(0, false));
            Assert.Equal(0x0D, b.ReverseBit(3));
            Assert.Equal(b, b.ReverseBit(3).ReverseBit(3));
        }

        [Fact]
        public void ObjectToBytesRoundTripAndFailures()
        {
            var list = new List<string> { "法律", "law" };
            byte[] bytes = list.ObjectToBytes();
            Assert.Equal(list, bytes.BytesToObject<List<string>>());
            Assert.Equal(list, (List<string>)bytes.BytesToObject());

            // A Form is not serializable, so the result is an empty array rather than an
            // exception.
            Assert.Empty(new Form().ObjectToBytes());
            // Unreadable bytes give null, bytes read as the wrong value type give its default 0,
            // and null input gives null.
            Assert.Null(new byte[] { 1, 2, 3 }.BytesToObject<List<string>>());
            Assert.Equal(0, bytes.BytesToObject<int>());
            Assert.Null(((byte[])null).BytesToObject());
        }

        [Fact]
        public void RaiseCallsTheHandlerOnlyWhenThereIsOne()
        {
            EventHandler none = null;
            // Raising a null handler of either kind does nothing and does not throw.
            none.Raise(this);
            EventHandler<UnhandledExceptionEventArgs> noneTyped = null;
            noneTyped.Raise(this, null);

            object seen = null;
            EventArgs args = null;
            EventHandler handler = (s, e) => { seen = s; args = e; };
            handler.Raise(this);
            Assert.Same(this, seen);
            // Raise without arguments passes EventArgs.Empty.
            Assert.Same(EventArgs.Empty, args);

            EventHandler<CustomEventArgs> typed = (s, e) => args = e;
            // The generic form without arguments hands the handler a CustomEventArgs instance.
            typed.Raise(this);
            Assert.IsType<CustomEventArgs>(args);
        }

        public class CustomEventArgs : EventArgs { }

        [Fact]
        public void GetControlsAndAllWalkNestedItems()
        {
            var form = new Form();
            var panel = new Panel();
            var inner = new TextBox();
            var outer = new TextBox();
            panel.Controls.Add(inner);
            form.Controls.Add(panel);
            form.Controls.Add(outer);

            var boxes = form.GetControls<TextBox>();
            Assert.Equal(2, boxes.Count);
            Assert.Contains(inner, boxes);
            // Only descendants are searched, so the form itself is never included.
            Assert.DoesNotContain(form, form.GetControls<Form>());
            // All lists nested items before their container: inner, then panel, then outer.
            Assert.Equal(new Control[] { inner, panel, outer }, form.Controls.All());

            var tree = new TreeView();
            var root = tree.Nodes.Add("root");
            var child = root.Nodes.Add("child");
            // Tree nodes follow the same child-before-parent order.
            Assert.Equal(new[] { child, root }, tree.Nodes.All());

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            var open = new ToolStripMenuItem("Open");
            file.DropDownItems.Add(open);
            file.DropDownItems.Add(new ToolStripSeparator());
            menu.Items.Add(file);
            menu.Items.Add(new ToolStripLabel("label"));
            // Only ToolStripMenuItem entries are returned; the separator and the label are left
            // out.
            Assert.Equal(new[] { open, file }, menu.Items.All());
        }

        [Fact]
        public void FaderFadesInToOneAndOutToZero()
        {
            using (var form = new Form())
            {
                var fader = new FormExtensions.Fader(form);
                fader.FadeIn();
                // FadeIn first sets opacity to 0, and the change happens over timer ticks, which
                // only fire while Pump runs the message loop.
                Assert.Equal(0.0, form.Opacity, 2);
                Pump(() => form.Opacity >= 1.0);
                Assert.Equal(1.0, form.Opacity, 2);

                fader.FadeOut();
                Pump(() => form.Opacity <= 0.0);
                Assert.Equal(0.0, form.Opacity, 2);
            }
        }

        /// <summary>
        /// Runs the message loop every 5 ms until done returns true or 10 seconds pass. It never
        /// fails on a timeout, so the assert that follows it reports a fade that did not finish.
        /// </summary>
        internal static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }
    }
}
