/*
 * Describes one wizard step: the control that shows it, its title and description, whether it
 * animates, its kind and the navigation it allows. The kind-based constructor derives the
 * navigation flags from the kind. The flags-based constructor takes the flags directly and marks
 * the page as Custom.
 */
using System;
using System.Windows.Forms;

namespace SimpleWizardLib
{
    /// <summary>
    /// Each value is a separate bit, so values combine, as in CanMoveNext | CanMovePrevious.
    /// </summary>
    [Flags()]
    public enum WizardPageBehavior
    {
        None = 0x000,
        CanMoveNext = 0x001,
        CanMovePrevious = 0x002,
        NextIsClose = 0x004
    }

    public enum WizardPageType
    {
        Custom = 0,
        Normal = 1,
        Welcome = 2,
        Progress = 3,
        Summary = 4,
        Finish = 5
    }

    public class WizardPage
    {
        private ScrollableControl page;
        private string title;
        private string description;
        private bool animate;
        private WizardPageType type;
        /// <summary>
        /// Progress and Summary pages keep this default, because their switch cases leave it
        /// untouched.
        /// </summary>
        private WizardPageBehavior behavior = WizardPageBehavior.CanMoveNext | WizardPageBehavior.CanMovePrevious;

        /// <summary>
        /// These overloads chain down to the kind-based constructor, defaulting to an empty
        /// description, no animation and the Normal kind.
        /// </summary>
        public WizardPage(ScrollableControl page, string title) : this(page, title, "") { }
        public WizardPage(ScrollableControl page, string title, string description) : this(page, title, description, false) { }
        public WizardPage(ScrollableControl page, string title, string description, bool animate) : this(page, title, description, animate, WizardPageType.Normal) { }
        public WizardPage(ScrollableControl page, string title, string description, bool animate, WizardPageType type)
        {
            this.page = page;
            this.title = title;
            this.description = description;
            this.animate = animate;
            this.type = type;

            switch (type)
            {
                case WizardPageType.Custom:
                    throw new Exception();
                case WizardPageType.Normal:
                    behavior = WizardPageBehavior.CanMoveNext | WizardPageBehavior.CanMovePrevious;
                    break;
                // A welcome page can only move forward.
                case WizardPageType.Welcome:
                    behavior = WizardPageBehavior.CanMoveNext;
                    break;
                // A finish page drops both move flags and keeps only NextIsClose.
                case WizardPageType.Finish:
                    behavior = WizardPageBehavior.NextIsClose;
                    break;
                case WizardPageType.Progress:
                case WizardPageType.Summary:
                    break;
            }
        }

        public WizardPage(ScrollableControl page, string title, string description, bool animate, WizardPageBehavior behavior)
        {
            this.page = page;
            this.title = title;
            this.description = description;
            this.animate = animate;
            this.behavior = behavior;
            // Type is set through the property after the other fields, so it reads Custom while
            // Behavior holds exactly the flags given, even None.
            this.Type = WizardPageType.Custom;
        }

        public WizardPageBehavior Behavior
        {
            get { return behavior; }
            set { behavior = value; }
        }

        public ScrollableControl Page
        {
            get { return page; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool Animate
        {
            get { return animate; }
            set { animate = value; }
        }

        public WizardPageType Type
        {
            get { return type; }
            set { type = value; }
        }
    }
}
