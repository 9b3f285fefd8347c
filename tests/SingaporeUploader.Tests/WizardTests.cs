/*
 * Drives the wizard at two levels. The main window is opened through TestUtil after settings are
 * reset, then moved between its image and album pages by pressing buttons. Below that, a bare
 * Wizard with three empty pages is stepped through, and the Pages helper records the leaving and
 * entering events so a test can compare return values with the events that fired.
 * FormResizeAnimator is also run on a plain Form near the bottom of the screen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SimpleWizardLib;
using SingaporeUploader.i18n;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class WizardTests
    {
        [Fact]
        public void StartOpensOnTheImagesPageAndMovesThroughThePages()
        {
            // FreshStart deletes the settings and recovery files, so the window's first state does
            // not depend on what earlier tests saved.
            TestUtil.FreshStart();
            string dir = TestUtil.NewFolder();
            TestMainForm form = TestUtil.OpenWindow();

            Assert.Equal(Language.AddImages, TestUtil.Title(form));
            Assert.Equal(Language.DropImagesToAdd, TestUtil.Find<Label>(form, "lblDescription").Text);
            Assert.False(TestUtil.Find<Button>(form, "btPrevious").Enabled);
            Assert.Equal(Language.Next, TestUtil.Find<Button>(form, "btNext").Text);
            Assert.Equal(new Size(600, 60 + 380 + 64), form.ClientSize);
            Assert.NotNull(form.Icon);

            form.AddImages(new[] { TestUtil.Jpeg(dir, "a.jpg", 64, 48, Color.Red) });
            TestUtil.Press(form, "btNext");
            Assert.Equal(Language.EditAlbumInfo, TestUtil.Title(form));
            Assert.True(TestUtil.Find<Button>(form, "btPrevious").Enabled);
            // The album information page is smaller and animated to its size.
            TestUtil.Pump(() => form.ClientSize.Height <= 60 + 260 + 64);

            TestUtil.Press(form, "btPrevious");
            Assert.Equal(Language.AddImages, TestUtil.Title(form));
            Assert.True(TestUtil.Find<Panel>(form, "pnlImages").Visible);
            Assert.False(TestUtil.Find<Panel>(form, "pnlAlbumInfo").Visible);
            // Close lets the resize animation run for 1.5 seconds before disposing the window.
            TestUtil.Close(form);
        }

        [Fact]
        public void ResizeAnimatorReachesEachDimensionAndKeepsTheWindowOnScreen()
        {
            Form form = new Form();
            form.StartPosition = FormStartPosition.Manual;
            form.ClientSize = new Size(300, 300);
            form.Show();
            Rectangle screen = Screen.FromControl(form).WorkingArea;
            // The window starts so near the bottom of the working area that growing 100 pixels
            // taller in place would push it past the edge.
            form.Location = new Point(screen.Left + 10, screen.Bottom - 350);

            // Taller but narrower: the height grows while the width shrinks.
            new FormResizeAnimator(form, new Size(200, 400)).Animate();
            TestUtil.Pump(() => form.ClientSize == new Size(200, 400));
            Assert.True(form.Bottom <= screen.Bottom);
            form.Dispose();
        }

        private class Pages
        {
            public readonly Wizard Wizard;
            public readonly WizardPage[] Page = new WizardPage[3];
            public readonly List<string> Events = new List<string>();

            public Pages()
            {
                Wizard = new Wizard(new GenericWizardRenderer(new Panel(), new Panel(), new Panel()));
                for (int i = 0; i < Page.Length; i++)
                {
                    Page[i] = new WizardPage(new Panel(), "page " + i);
                    Wizard.AddPage(Page[i]);
                }
                // These recorders are added before any test's cancelling handlers, so an event is
                // logged even when a later handler cancels it.
                Wizard.PageLeaving += (s, e) => Events.Add("leaving " + e.Page.Title);
                Wizard.PageEntering += (s, e) => Events.Add("entering " + e.Page.Title);
            }
        }

        [Fact]
        public void MovingPastEitherEndFailsAndKeepsThePage()
        {
            Pages pages = new Pages();
            // A new wizard has no current page. MovePrevious fails, and the first MoveNext enters
            // page 0.
            Assert.False(pages.Wizard.MovePrevious());
            Assert.True(pages.Wizard.MoveNext());
            // Page 0 is the first page, so moving back from it fails.
            Assert.False(pages.Wizard.MovePrevious());
            Assert.True(pages.Wizard.MoveToPage(pages.Page[2]));
            pages.Events.Clear();

            Assert.False(pages.Wizard.MoveNext());
            // Moving past the last page still raises PageLeaving for page 2 but enters nothing,
            // and page 2 stays current.
            Assert.Equal(new[] { "leaving page 2" }, pages.Events);
            Assert.Same(pages.Page[1], pages.Wizard.PeekPreviousPage());
            Assert.Null(pages.Wizard.PeekNextPage());
        }

        [Fact]
        public void CancelledLeavingOrEnteringKeepsTheCurrentPage()
        {
            Pages pages = new Pages();
            pages.Wizard.MoveNext();
            pages.Events.Clear();
            bool cancelLeaving = true;
            pages.Wizard.PageLeaving += (s, e) => e.Cancel = cancelLeaving;
            pages.Wizard.PageEntering += (s, e) => e.Cancel = !cancelLeaving;

            // The cancelled leave is logged, and no entering event follows it.
            Assert.False(pages.Wizard.MoveNext());
            cancelLeaving = false;
            Assert.False(pages.Wizard.MoveNext());
            Assert.Same(pages.Page[1], pages.Wizard.PeekNextPage());
            // The second attempt leaves page 0 and then cancels entering page 1, so page 0 stays
            // current and page 1 is still next.
            Assert.Equal(new[] { "leaving page 0", "leaving page 0", "entering page 1" }, pages.Events);
        }

        [Fact]
        public void MoveToPageEntersAKnownPageOnly()
        {
            Pages pages = new Pages();
            // A page that was never added to the wizard cannot be entered.
            Assert.False(pages.Wizard.MoveToPage(new WizardPage(new Panel(), "stranger")));
            Assert.True(pages.Wizard.MoveToPage(pages.Page[1]));
            // Jumping straight to page 1 sets its neighbours from the order the pages were added.
            Assert.Same(pages.Page[0], pages.Wizard.PeekPreviousPage());
            Assert.Same(pages.Page[2], pages.Wizard.PeekNextPage());
        }
    }
}
