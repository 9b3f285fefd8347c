/*
 * Four timer states, numbered implicitly from 0 through 3 in declaration order.
 */
namespace ImageViewer.Painters {
	public enum TimerState {
	    Showing,
		Waiting,
		Hiding,
		Hidden
	};
}
