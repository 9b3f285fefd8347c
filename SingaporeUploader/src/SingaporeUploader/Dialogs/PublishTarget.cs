/*
 * Defines four publish destinations, with None as the default zero value.
 */
using System.Windows.Forms;

namespace SingaporeUploader.Dialogs {
	public enum PublishTarget {
	    None,
		LocalFile,
		Ftp,
		Http
	}
}
