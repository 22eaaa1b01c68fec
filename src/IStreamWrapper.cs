/*
 * Makes a .NET Stream usable where the manager takes a COM IStream. Read and Write pass the
 * caller's buffer to the wrapped stream from offset 0 and report their byte counts through
 * optional out pointers. Every other IStream member throws an ExternalException carrying
 * STG_E_INVALIDFUNCTION.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelriFen
{
	/// <summary>
	/// IStreamWrapper hands a .NET Stream to the manager as a COM IStream.
	/// Only Read and Write are used; the other members are not supported.
	/// </summary>
	public class IStreamWrapper : IStream
	{
		// ***********************************************************************
		public const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);

		/// <summary>
		/// Nothing in this class disposes the wrapped stream, so whoever created it still owns it
		/// and must close it.
		/// </summary>
		protected Stream stream;

		// ***********************************************************************
		public IStreamWrapper(Stream stream)
		{
			this.stream = stream;
		}

		// ***********************************************************************
		public virtual void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			// Stream.Read may return fewer than cb bytes. The true count is what goes back to the
			// caller, and it is 0 at the end of the stream, so a caller that reads until it sees 0
			// stops there.
			int iRead = stream.Read(pv, 0, cb);
			// COM callers may pass a null pointer when they do not want the count.
			if(pcbRead != IntPtr.Zero)
				Marshal.WriteInt32(pcbRead, iRead);
		}

		// ***********************************************************************
		public virtual void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			stream.Write(pv, 0, cb);
			// Stream.Write writes all cb bytes or throws, so cb is reported as the count written.
			if(pcbWritten != IntPtr.Zero)
				Marshal.WriteInt32(pcbWritten, cb);
		}

		// ***********************************************************************
		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void SetSize(long libNewSize) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void Commit(int grfCommitFlags) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void Revert() { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void LockRegion(long libOffset, long cb, int dwLockType) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
		public void Clone(out IStream ppstm) { throw new ExternalException(null, STG_E_INVALIDFUNCTION); }
	}   //  end class IStreamWrapper
}   //  end namespace SelriFen
