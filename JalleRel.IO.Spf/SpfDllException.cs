/*
 * Spf throws this when a native call returns anything but Ok, and it keeps the returned code in
 * ResultCode beside the message text.
 */
using System;

namespace JalleRel.IO.Spf
{
	//wrapper for SPF-Dll errors.
	public class SpfDllException : Exception {
		/// <summary>
		/// Leaves the default exception message; Spf.ReadMemory uses this form with NoAnswer when a
		/// reply is shorter than requested.
		/// </summary>
		public SpfDllException(SpfResultCode resultCode) {
			this._resultCode = resultCode;
		}
		public SpfDllException(SpfResultCode resultCode, string message) : base(message) {
			this._resultCode = resultCode;
		}
		public SpfDllException(SpfResultCode resultCode, string message, Exception inner) : base(message, inner) {
			this._resultCode = resultCode;
		}
		private SpfResultCode _resultCode;
		public SpfResultCode ResultCode {
			get{return _resultCode;}
		}
	}
}
