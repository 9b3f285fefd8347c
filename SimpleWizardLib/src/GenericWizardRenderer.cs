/*
 * Stacks an optional header, the page control and an optional footer top to bottom from the
 * top-left corner, and stretches header and footer to the page's width. After each render
 * PreferredSize holds the size of the whole stack.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SimpleWizardLib
{
    public class GenericWizardRenderer : IWizardRenderer
    {
        private ScrollableControl container;
        private ScrollableControl header;
        private ScrollableControl footer;
        private Size preferredSize;

        public GenericWizardRenderer(ScrollableControl container) : this(container, null, null)
        {
            
        }

        public GenericWizardRenderer(ScrollableControl container, ScrollableControl header, ScrollableControl footer)
        {
            this.container = container;
            this.header = header;
            this.footer = footer;
        }

        public Size PreferredSize
        {
            get { return preferredSize; }
            set { preferredSize = value; }
        }

        /// <summary>
        /// Example: a 300x200 page with a 50-high header and a 40-high footer puts the header at y
        /// 0, the page at y 50 and the footer at y 250, and sets PreferredSize to 300x290.
        /// </summary>
        public void RenderWizardPage(WizardPage page)
        {
            int pageLeft = 0;
            int pageTop = 0;
            int pageWidth = page.Page.Width;

            if (header != null)
            {
                header.Location = new Point(pageLeft, pageTop);
                header.Width = pageWidth;
                pageTop += header.Height;
            }

            page.Page.Location = new Point(pageLeft, pageTop);
            pageTop += page.Page.Height;

            if (footer != null)
            {
                footer.Location = new Point(pageLeft, pageTop);
                footer.Width = pageWidth;
                pageTop += footer.Height;
            }

            preferredSize = new Size(pageWidth, pageTop);
        }
    }
}
