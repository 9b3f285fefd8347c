/*
 * Keeps a list of selected controls, painting each selected control red and giving it back its
 * parent's background when it is unselected. SelectionChanged fires after every change, except
 * between BeginUpdate and EndUpdate, which fire once at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Drawing;

namespace SingaporeUploader.Utilities
{
	public class SelectionManager<T> where T : Control
	{
		private static Color HOT_COLOR = Color.Red;


		private List<T> selectedControls = new List<T>();

		private bool inUpdate = false;
		public void BeginUpdate() {
			inUpdate = true;
		}

		public void EndUpdate() {
			inUpdate = false;
			OnSelectionChanged();
		}

		public T[] SelectedControls {
			get {
				// Returns a snapshot array, unlike SelectedControlsList, which reflects later
				// changes.
				return selectedControls.ToArray();
			}
		}

		public ReadOnlyCollection<T> SelectedControlsList {
			get {
				return selectedControls.AsReadOnly();
			}
		}

		public int Count {
			get {
				return selectedControls.Count;
			}
		}

		public event EventHandler SelectionChanged;
		protected void OnSelectionChanged() {
			if (!inUpdate && SelectionChanged != null)
				SelectionChanged(this, new EventArgs());
		}

		public void Select(T control) {
			Select(new T[] { control });
		}

		public void Select(T[] controls) {

			// No duplicate check: selecting the same control twice stores it twice.
			selectedControls.AddRange(controls);
			foreach (T control in controls) {
				control.BackColor = HOT_COLOR;
			}

			OnSelectionChanged();
		}

		private void unSelect(T control) {
			// The control must still have a parent.
			control.BackColor = control.Parent.BackColor;
		}

		public void UnSelect(T control) {
			unSelect(control);
			selectedControls.Remove(control);
			OnSelectionChanged();
		}

		public void Clear() {
			foreach (T selControl in selectedControls) {
				// Disposed or null entries are not repainted but are still removed by the Clear
				// below.
				if (selControl != null && !selControl.IsDisposed)
					unSelect(selControl);
			}
			selectedControls.Clear();
			OnSelectionChanged();
		}
	}
}
