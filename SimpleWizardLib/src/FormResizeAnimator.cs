using System.Drawing;
using System.Windows.Forms;
using System.Timers;

namespace SimpleWizardLib
{
    /// <summary>
    /// Resizes the given Form to the given client size with a
    /// small animation effect.
    /// </summary>
    public class FormResizeAnimator
    {
        /// <summary>
        /// Only the form's client area is resized; its position is changed once, before the timer
        /// starts.
        /// </summary>
        private Form form;
        /// <summary>
        /// Each dimension grows or shrinks on its own: it steps only in its own direction and stops
        /// once it is at or past the target.
        /// </summary>
        private bool HeightExpands = true;
        private bool WidthExpands = true;
        private System.Timers.Timer resizer;
        private Size targetSize;
        /// <summary>
        /// Create a new animator to resize the given form to the
        /// given size
        /// </summary>
        /// <param name="form">The Form to resize</param>
        /// <param name="targetSize">The target client size of the form</param>
        public FormResizeAnimator(Form form, 
                                  Size targetSize)
        {
            this.form = form;
            this.targetSize = targetSize;
        }

        /// <summary>
        /// Start the animation
        /// </summary>
        public void Animate()
        {
            // See if the form expands or contracts
            HeightExpands = targetSize.Height >= form.ClientSize.Height;
            WidthExpands = targetSize.Width >= form.ClientSize.Width;

            // The window is the target client size plus the title bar and borders
            Size windowSize = targetSize + (form.Size - form.ClientSize);

            // Clip the target vertical location
            if (form.Top + windowSize.Height + 10 >
                Screen.FromControl(form).WorkingArea.Bottom)
            {
                form.Top = Screen.FromControl(form).WorkingArea.Bottom -
                    windowSize.Height;
            }

            // Clip the target horizontal location
            if (form.Left + windowSize.Width + 10 >
                Screen.FromControl(form).WorkingArea.Right)
            {
                form.Left = Screen.FromControl(form).WorkingArea.Right -
                    windowSize.Width;
            }

            // Set up timer and start it
            resizer = new System.Timers.Timer();
            resizer.Interval = 50;
            // Elapsed is marshalled onto the form's UI thread, so ClientSize can be set from the
            // handler.
            resizer.SynchronizingObject = form;
            resizer.Elapsed += resizer_Elapsed;
            resizer.Start();
        }

        private void resizer_Elapsed(object sender, ElapsedEventArgs e)
        {
            const int MIN_RESIZE_SPEED = 1;
            const int RESIZE_STEP = 5;
            bool horizontalDone = false;
            bool verticalDone = false;

            if (resizer.Interval > MIN_RESIZE_SPEED)
            {
                // Each tick shortens the interval by 10%, and the cast truncates, so the animation
                // speeds up: 50, 45, 40, 36, 32 ms and so on, down to 1 ms.
                resizer.Interval = (int)(resizer.Interval * 0.9);
            }

            // Resize the height
            if (HeightExpands)
            {
                if (form.ClientSize.Height >= targetSize.Height)
                {
                    verticalDone = true;
                }
                else
                {
                    // The size grows in 5-pixel steps, so it can end up to 4 pixels past the
                    // target and is never snapped back to it.
                    form.ClientSize = new Size(form.ClientSize.Width,
                                         form.ClientSize.Height + RESIZE_STEP);
                }
            }
            else
            {
                if (form.ClientSize.Height <= targetSize.Height)
                {
                    verticalDone = true;
                }
                else
                {
                    form.ClientSize = new Size(form.ClientSize.Width,
                                         form.ClientSize.Height - RESIZE_STEP);
                }
            }

            // Resize the width
            if (WidthExpands)
            {
                if (form.ClientSize.Width >= targetSize.Width)
                {
                    horizontalDone = true;
                }
                else
                {
                    form.ClientSize = new Size(form.ClientSize.Width + RESIZE_STEP,
                                         form.ClientSize.Height);
                }
            }
            else
            {
                if (form.ClientSize.Width <= targetSize.Width)
                {
                    horizontalDone = true;
                }
                else
                {
                    form.ClientSize = new Size(form.ClientSize.Width - RESIZE_STEP,
                                         form.ClientSize.Height);
                }
            }

            // Stop the animation if the form has reached its target
            if (horizontalDone && verticalDone)
            {
                resizer.Stop();
                // The interval is reset to 50 so a later start begins at the original speed.
                resizer.Interval = 50;
            }            
        }
    }
}
