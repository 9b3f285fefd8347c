/*
 * Keeps wizard pages in the order they were added and tracks one current page, which can move
 * forwards, backwards or to a chosen page. Every move goes through MoveToPage. It asks the current
 * page's PageLeaving handlers, then the target's PageEntering handlers. Only if neither cancels
 * does it make the target current, have the renderer lay it out and raise PageEntered. Before the
 * first move no page is current.
 */
using System;
using System.Collections.Generic;

namespace SimpleWizardLib
{
    public class Wizard
    {
        private readonly LinkedList<WizardPage> pages;
        /// <summary>
        /// Null until the first successful move, so MoveNext starts from the first page and
        /// MovePrevious returns false.
        /// </summary>
        private LinkedListNode<WizardPage> currentPage;
        private readonly IWizardRenderer renderer;
        
        public event EventHandler<CancelPageEventArgs> PageEntering;
        public event EventHandler<PageEventArgs> PageEntered;
        public event EventHandler<CancelPageEventArgs> PageLeaving;

        public Wizard(IWizardRenderer renderer)
        {
            this.renderer = renderer;
            pages = new LinkedList<WizardPage>();
        }

        public LinkedListNode<WizardPage> AddPage(WizardPage page)
        {
            pages.AddLast(page);
            // The returned node lets callers jump to this page with MoveToPage without searching
            // the list.
            return pages.Last;
        }

        public bool MoveNext()
        {
            // With no pages, First is null, so the first MoveNext returns false and raises no
            // event.
            return currentPage == null ? MoveToPage(pages.First) : MoveToPage(currentPage.Next);
        }

        public bool MovePrevious()
        {
            return currentPage == null ? false : MoveToPage(currentPage.Previous);
        }

        public bool MoveToPage(WizardPage page)
        {
            LinkedListNode<WizardPage> pageNode = pages.Find(page);
            // Find returns the first node holding the page, so a page added twice is reached at
            // its first position. A page that is not in the list gives false without raising any
            // event.
            return pageNode != null && MoveToPage(pageNode);
        }

        public bool MoveToPage(LinkedListNode<WizardPage> target)
        {
            // The leaving check runs before the target is checked, so PageLeaving fires even when
            // the move then fails for a null target or a cancelled PageEntering. In those cases
            // the current page stays unchanged.
            if (currentPage != null && OnPageLeaving(currentPage.Value))
                return false;
            
            if (target != null)
            {
                if (OnPageEntering(target.Value)) return false;
                
                currentPage = target;
                renderer.RenderWizardPage(target.Value);
                OnPageEntered(target.Value);
                return true;
            }
            else
                return false;
        }

        public WizardPage PeekPreviousPage()
        {
            if (currentPage != null && currentPage.Previous != null)
                return currentPage.Previous.Value;
            else
                return null;
        }

        public WizardPage PeekNextPage()
        {
            if (currentPage != null && currentPage.Next != null)
                return currentPage.Next.Value;
            else
                return null;
        }

        private bool OnPageEntering(WizardPage page)
        {
            if (PageEntering != null)
            {
                CancelPageEventArgs e = new CancelPageEventArgs(page);
                PageEntering(this, e);
                // All handlers share one args object, so Cancel holds whatever value the last
                // handler to set it left.
                return e.Cancel;
            }

            return false;
        }

        private void OnPageEntered(WizardPage page)
        {
            if (PageEntered != null) PageEntered(this, new PageEventArgs(page));
        }

        private bool OnPageLeaving(WizardPage page)
        {
            if (PageLeaving != null)
            {
                CancelPageEventArgs e = new CancelPageEventArgs(page);
                PageLeaving(this, e);
                return e.Cancel;
            }

            return false;
        }
    }

    public class PageEventArgs : EventArgs
    {
        private WizardPage page;
        public PageEventArgs(WizardPage page)
        {
            this.page = page;
        }

        public WizardPage Page
        {
            get { return page; }
        }
    }

    public class CancelPageEventArgs : PageEventArgs
    {
        private bool cancel = false;
        public CancelPageEventArgs(WizardPage page) : base(page) { }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
