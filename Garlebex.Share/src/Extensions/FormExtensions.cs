/*
 * Walks WinForms control, tree-node and menu-item hierarchies, and fades a form's opacity in timed
 * steps. GetControls walks the tree with an explicit stack of child collections. The All overloads
 * recurse and yield each descendant before its parent. Fader keeps a form, a timer and a signed
 * step: FadeIn or FadeOut sets the sign and starts the timer, and each tick adds the step until
 * opacity reaches a bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Garlebex.Share.Extensions
{
    public static class FormExtensions
    {
        public static List<T> GetControls<T>(this Form form)
        {
            return GetControls<T>((Control)form);
        }

        /// <summary>
        /// Returns descendants of type T but never tests the root itself. Because the stack pops
        /// the last collection pushed, the results do not follow plain tree order.
        /// </summary>
        public static List<T> GetControls<T>(this Control form)
        {
            var foundControls = new List<T>();

            var stack = new Stack<Control.ControlCollection>();

            var children = form.Controls;



            stack.Push(children);

            while (stack.Count > 0)
            {
                children = stack.Pop();

                foundControls.AddRange(children.OfType<T>());

                foreach (Control control in children)
                    stack.Push(control.Controls);
            }



            return foundControls;
        }

        public static IEnumerable<Control> All(this Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                foreach (Control innerControl in control.Controls.All())
                    yield return innerControl;

                yield return control;
            }
        }

        public static IEnumerable<TreeNode> All(this TreeNodeCollection treeNodes)
        {
            foreach (TreeNode treeNode in treeNodes)
            {
                foreach (TreeNode innerTreeNode in treeNode.Nodes.All())
                    yield return innerTreeNode;

                yield return treeNode;
            }
        }

        public static IEnumerable<ToolStripMenuItem> All(this ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Items that are not menu items, such as separators, are skipped, and nothing
                // beneath them is visited.
                if (item is ToolStripMenuItem)
                {
                    var menuItem = (item as ToolStripMenuItem);
                    foreach (ToolStripMenuItem innerMenuItem in menuItem.DropDownItems.All())
                        yield return innerMenuItem;

                    yield return menuItem;
                }
            }
        }

        public class Fader
        {
            public Fader(Form targetForm)
            {
                this.TargetForm = targetForm;
                this.FadeTimer = new Timer();
                this.FadeTimer.Interval = 40;
                this.FadeTimer.Tick += new EventHandler(FaderTimer_Tick);
                // The default step is 0.05 per 40 ms tick, so a full fade takes 20 ticks, about
                // 0.8 s.
                this.OpacityDelta = 0.05;
            }

            /// <summary>
            /// Takes seconds as fade duration.
            /// </summary>
            public Fader(Form targetForm, int seconds)
            : this(targetForm)
            {
                // For example, seconds = 2 gives a step of 1/40 per 50 ms tick, so a full fade
                // takes 40 ticks, or 2 s. With seconds = 0 the step is infinite, and the first
                // tick reaches the bound at once.
                this.OpacityDelta = 1.0 / (20 * seconds);
                this.FadeTimer.Interval = 50;
            }

            private void FaderTimer_Tick(object sender, EventArgs e)
            {
                this.TargetForm.Opacity += this.OpacityDelta;
                // The sign of the step decides which bound stops the timer.
                if (this.OpacityDelta > 0.0 && this.TargetForm.Opacity >= 1.0)
                {
                    this.FadeTimer.Enabled = false;
                }
                else if (this.OpacityDelta < 0.0 && this.TargetForm.Opacity <= 0.0)
                {
                    this.FadeTimer.Enabled = false;
                }
            }

            public void FadeIn()
            {
                // A fade-in always restarts from fully transparent, while FadeOut starts from the
                // current opacity.
                this.TargetForm.Opacity = 0.0;
                this.OpacityDelta = Math.Abs(this.OpacityDelta);
                this.FadeTimer.Enabled = true;
            }

            public void FadeOut()
            {
                this.OpacityDelta = -1 * Math.Abs(this.OpacityDelta);
                this.FadeTimer.Enabled = true;
            }

            private Form TargetForm { get; set; }
            private Timer FadeTimer { get; set; }
            private double OpacityDelta { get; set; }
        }

        public static void FadeIn(this Form form, int seconds)
        {
            // Each call builds its own Fader, whose timer disables itself at the bound.
            var fader = new Fader(form, seconds);
            fader.FadeIn();
        }

        public static void FadeOut(this Form form)
        {
            // Uses the default step of 0.05 per 40 ms.
            var fader = new Fader(form);
            fader.FadeOut();
        }
    }


}
