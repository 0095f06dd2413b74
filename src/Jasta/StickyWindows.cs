/*
 * Keeps a set of forms docked to the edges of a main form. Add records which edge of a form
 * already touches the main form and its offset along that edge, then watches the form's Move
 * event. Moving a registered form snaps it to a main-form edge when it comes within padding pixels
 * of that edge, and undocks it otherwise. Moving the main form repositions each docked form by its
 * stored edge and offset, and minimizes or restores docked forms with it. The moveParent flag
 * makes the form handler ignore moves caused by that repositioning.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace Jasta
{
    public class StickyWindows
    {
        // docking state of an attached form
        internal class StickInfo
        {
            public Form form;
            public AnchorStyles anchor;
            public int offsetX;
            public int offsetY;
        }
        private Form mainForm;
        /// <summary>
        /// Snap distance in pixels on each side of a main-form edge.
        /// </summary>
        private int padding = 8;
        /// <summary>
        /// Keyed by form.GetHashCode(), with a StickInfo as each value.
        /// </summary>
        private SortedList windowList = new SortedList();
        /// <summary>
        /// True while mainForm_Move is repositioning docked forms.
        /// </summary>
        private bool moveParent = false;

        public StickyWindows(Form mainForm)
        {
            this.mainForm = mainForm;
            this.mainForm.Move += new EventHandler(mainForm_Move);
        }

        public Form MainForm
        {
            get { return mainForm; }
        }

        public void Add(Form form)
        {
            StickInfo info = new StickInfo();
            info.form = form;
            // Edges are compared exactly. When several match, the last check wins; when none
            // match, the anchor stays None.
            if (form.Right == this.MainForm.Left)
            {
                info.anchor = AnchorStyles.Right;
            }
            if (form.Left == this.MainForm.Right)
            {
                info.anchor = AnchorStyles.Left;
            }
            if (form.Top == this.MainForm.Bottom)
            {
                info.anchor = AnchorStyles.Top;
            }
            if (form.Bottom == this.MainForm.Top)
            {
                info.anchor = AnchorStyles.Bottom;
            }
            switch (info.anchor)
            {
                case AnchorStyles.Top:
                case AnchorStyles.Bottom:
                    info.offsetX = form.Left - mainForm.Left;
                    break;
                case AnchorStyles.Left:
                case AnchorStyles.Right:
                    info.offsetY = form.Top - mainForm.Top;
                    break;
            }
            // SortedList.Add throws ArgumentException if a form with the same hash code is already
            // registered, e.g. when one form is added twice.
            this.windowList.Add(form.GetHashCode(), info);
            form.Move += new EventHandler(form_Move);
            return;
        }
        public void Remove(Form form)
        {
            // Removing an unknown form does nothing. The Move handler stays attached, but
            // form_Move then finds no entry and ignores the form.
            this.windowList.Remove(form.GetHashCode());
        }

        private void form_Move(object sender, EventArgs e)
        {
            // Moves made by mainForm_Move must not recompute anchors or offsets.
            if (moveParent) { return; }
            Form form = sender as Form;
            StickInfo stickInfo = (StickInfo)windowList[form.GetHashCode()];
            if (stickInfo != null)
            {
                // Minimized or maximized forms keep their current docking.
                if (stickInfo.form.WindowState != FormWindowState.Normal)
                {
                    return;
                }
                // The form is undocked first; the checks below dock it again only if it lies near
                // an edge, and a later match overrides an earlier one.
                stickInfo.anchor = AnchorStyles.None;
                // sticks to right of form
                if ((stickInfo.form.Left > this.MainForm.Right - padding) &&
                     (stickInfo.form.Left < this.MainForm.Right + padding) &&
                     (stickInfo.form.Top < this.MainForm.Bottom) &&
                     (stickInfo.form.Bottom > this.MainForm.Top))
                {
                    // E.g. with the main right edge at 500, a form with its left at 505 that
                    // overlaps vertically moves to 500 and anchors Left. Setting Left raises Move
                    // again, and the nested call sees the form exactly on the edge, inside the
                    // band, so it produces the same anchor.
                    stickInfo.form.Left = this.MainForm.Right;
                    stickInfo.anchor = AnchorStyles.Left;
                    stickInfo.offsetY = stickInfo.form.Top - mainForm.Top;
                }
                if ((stickInfo.form.Right < this.MainForm.Left + padding) &&
                    (stickInfo.form.Right > this.MainForm.Left - padding) &&
                    (stickInfo.form.Top < this.MainForm.Bottom) &&
                    (stickInfo.form.Bottom > this.MainForm.Top))
                {
                    // Aligns the form's right edge with the main form's left edge.
                    stickInfo.form.Left = this.MainForm.Left - stickInfo.form.Width;
                    stickInfo.anchor = AnchorStyles.Right;
                    stickInfo.offsetY = stickInfo.form.Top - mainForm.Top;
                }
                if ((stickInfo.form.Top > this.MainForm.Bottom - padding) &&
                     (stickInfo.form.Top < this.MainForm.Bottom + padding) &&
                     (stickInfo.form.Right > this.MainForm.Left) &&
                     (stickInfo.form.Left < this.MainForm.Right))
                {
                    stickInfo.form.Top = this.MainForm.Bottom;
                    stickInfo.anchor = AnchorStyles.Top;
                    stickInfo.offsetX = stickInfo.form.Left - mainForm.Left;
                }
                if ((stickInfo.form.Bottom > this.MainForm.Top - padding) &&
                    (stickInfo.form.Bottom < this.MainForm.Top + padding) &&
                    (stickInfo.form.Right > this.MainForm.Left) &&
                    (stickInfo.form.Left < this.MainForm.Right))
                {
                    stickInfo.form.Top = this.MainForm.Top - stickInfo.form.Height;
                    stickInfo.anchor = AnchorStyles.Bottom;
                    stickInfo.offsetX = stickInfo.form.Left - mainForm.Left;
                }
            }
        }
        private void mainForm_Move(object sender, EventArgs e)
        {
            // While the main form is maximized, docked forms are left where they are.
            if (MainForm.WindowState == FormWindowState.Maximized)
            {
                return;
            }
            // Set before moving child forms so their Move events are ignored, and cleared after
            // the loop.
            moveParent = true;
            for (int i = 0; i < this.windowList.Count; i++)
            {
                StickInfo stickInfo = this.windowList.GetByIndex(i) as StickInfo;
                if (stickInfo != null)
                {
                    // Docked forms follow the main form into the minimized state; undocked ones
                    // fall through to checks that leave them unchanged.
                    if (MainForm.WindowState == FormWindowState.Minimized)
                    {
                        if (stickInfo.anchor != AnchorStyles.None)
                        {
                            stickInfo.form.WindowState = FormWindowState.Minimized;
                            continue;
                        }
                    }
                    // A minimized docked form is restored when the main form moves while not
                    // minimized, e.g. after it is restored.
                    if ((stickInfo.form.WindowState == FormWindowState.Minimized) &&
                        (stickInfo.anchor != AnchorStyles.None))
                    {
                        stickInfo.form.WindowState = FormWindowState.Normal;
                    }
                    // Position is rebuilt from the main form's edge plus the stored offset. An
                    // anchor of None matches no case, so undocked forms stay where they are.
                    switch (stickInfo.anchor)
                    {
                        case AnchorStyles.Left:
                            stickInfo.form.Left = this.MainForm.Right;
                            stickInfo.form.Top = MainForm.Top + stickInfo.offsetY;
                            break;
                        case AnchorStyles.Right:
                            stickInfo.form.Left = this.MainForm.Left - stickInfo.form.Width;
                            stickInfo.form.Top = MainForm.Top + stickInfo.offsetY;
                            break;
                        case AnchorStyles.Top:
                            stickInfo.form.Top = this.MainForm.Bottom;
                            stickInfo.form.Left = MainForm.Left + stickInfo.offsetX;
                            break;
                        case AnchorStyles.Bottom:
                            stickInfo.form.Top = this.MainForm.Top - stickInfo.form.Height;
                            stickInfo.form.Left = MainForm.Left + stickInfo.offsetX;
                            break;
                    }
                }
            }
            moveParent = false;
        }
    }
}
