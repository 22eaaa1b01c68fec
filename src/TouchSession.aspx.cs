/*
 * Handles a POST that names a session and passes it to Global.RasMgr.TouchSession, answering with
 * an empty TouchSessionOK element when the call returns. Failures are sorted by exception type
 * into a COM error code, the argument-error code or a generic error response, and a missing
 * SessionID gives error 1600.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelriFen
{
	public class TouchSession : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			string  strSessionID;
			bool	bResult;

			if (Request.HttpMethod == "POST")
			{
				Hashtable hashtable;

				//
				hashtable  = ParseXML();
				//1.an SessionID;
				strSessionID = GetHashtableString(hashtable , "SessionID"	, out bResult);

				if (bResult)
				{

					try
					{
						Global.RasMgr.TouchSession(strSessionID);
						Response.Write("<TouchSessionOK></TouchSessionOK>");

					}
					catch (System.Runtime.InteropServices.COMException ex)
					{
						// Only the low 16 bits of the HRESULT are kept as the code; for example
						// 0x80040640 gives 0x640, which is 1600.
						int lRetVal = ex.ErrorCode & 0x0000FFFF;
						ResponseError(lRetVal.ToString(), ex.Message);						
					}
					catch (System.ArgumentException ex)
					{
						ResponseError(m_kstrArgumentException, ex.Message);						
					}
					catch (System.Exception ex)
					{
						SendErrorResponse(ex.Message);
					}
				}
				else
				{
					ResponseError("1600", "Could not parse the incoming xml document");
					return;
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}

		}
	}
}
