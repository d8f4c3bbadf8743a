/*
 * Holds one request or reply for Spf.TransmitMessage: a command byte plus a payload. The valid
 * length is tracked apart from the backing array, which is allocated once in the constructor. The
 * indexer checks against Length, while CopyTo copies the whole array.
 */
using System;
using System.Collections.Generic;

namespace JalleRel.IO.Spf
{
	// Synchronous SPF message.
	public class SpfMsg
	{
		/// <summary>
		/// The payload array is sized to length, so Spf builds requests with the exact byte count
		/// and replies with the native DataLen.
		/// </summary>
		public SpfMsg(byte length) {
			this._cmd = 0;
			this._length = length;
			this._data = new byte[length];
		}

		private Byte[] _data;
		private Byte _length;
		/// <summary>
		/// Setting Length changes only the bound the indexer checks; the backing array keeps its
		/// constructed size.
		/// </summary>
		public Byte Length {
			get { return this._length; }
			set { this._length = value; }
		}

		private Byte _cmd;
		public Byte Command {
			get { return this._cmd; }
			set { this._cmd = value; }
		}

		public Byte this[Byte index] {
			get {
				if(index<0 || index>=this._length) {
					throw new ArgumentOutOfRangeException("index is out of range.");
				}
				return this._data[index];
			}
			set {
				if(index<0 || index>=this._length) {
					throw new ArgumentOutOfRangeException("index is out of range.");
				}
				this._data[index] = value;
			}
		}

		/// <summary>
		/// The target needs room for the full backing array from index on; Spf sizes it from
		/// Length, which matches as long as Length was not changed.
		/// </summary>
		public void CopyTo(Array array, int index) {
			this._data.CopyTo(array, index);
		}
	}
}
