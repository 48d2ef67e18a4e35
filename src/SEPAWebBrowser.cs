/*
 * A WebBrowser whose drawing and message handling can be switched off and on through
 * allowScreenUpdate.
 */
using System.Windows.Forms;

namespace SEPAmacher
{
    public class SEPAWebBrowser : WebBrowser
    {
        private bool screenUpdate = true;

        protected override void DefWndProc(ref Message m)
        {
            if (!this.screenUpdate) return;
            base.DefWndProc(ref m);
        }

        /// <summary>
        /// While updates are off, every window message is returned without being passed on or
        /// queued, so input and paint requests arriving in that time have no effect.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (!this.screenUpdate) return;
            base.WndProc(ref m);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.screenUpdate) base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.screenUpdate) base.OnPaintBackground(e);
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            if (this.screenUpdate) base.OnInvalidated(e);
        }

        /// <summary>
        /// Turning updates back on does not itself trigger a repaint.
        /// </summary>
        public bool allowScreenUpdate
        {
            get { return this.screenUpdate; }
            set { this.screenUpdate = value; }
        }
    }
}
