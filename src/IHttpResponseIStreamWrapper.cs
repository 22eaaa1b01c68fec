using System;
using System.Runtime.InteropServices;
using System.Web;

namespace SelriFen
{
	/// <summary>
	/// IHttpResponseIStreamWrapper does nothing, but provide other RAS
    /// ASPX pages a shorthand way to implement the IStream interface
    /// which will send document bytes to the HTTP Client using the Response 
    /// object.
	/// </summary>
	public class IHttpResponseIStreamWrapper : IStreamWrapper
	{
		// ***********************************************************************
		private HttpResponse m_HttpResponse;

		// ***********************************************************************
		public IHttpResponseIStreamWrapper(HttpResponse httpResponse)
			: base(httpResponse.OutputStream)
		{
			stream = stream;
			// The response is kept so that the client connection can be checked on every write.
			m_HttpResponse = httpResponse;
		}  //  end IHttpResponseIStreamWrapper()

		// ***********************************************************************
		/// <summary>
		/// Write() - Writes a sequence of bytes
		/// </summary>
		public override void Write(
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)]
		byte[] pv, 
			[In, MarshalAs(UnmanagedType.U4)]
		int cb,
			[Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)]
		IntPtr pcbWritten )			
		{
			// Bytes are written only while the client is still connected. Otherwise the throw
			// hands the COM caller a failing STG_E_INVALIDFUNCTION result, instead of writing to a
			// closed connection.
			if(m_HttpResponse.IsClientConnected)
				base.Write(pv, cb, pcbWritten);
			else
				throw new ExternalException(null, STG_E_INVALIDFUNCTION);
		}   //  end Write()
	}   //  end class IHttpResponseIStreamWrapper
}   //  end namespace SelriFen
