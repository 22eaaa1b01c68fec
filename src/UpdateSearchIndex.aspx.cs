/*
 * Handles a POST that names a session and calls Global.RasMgr.UpdateSearchIndex for it, returning
 * the manager's result string inside an UpdateSearchIndexOK element. A missing SessionID gives
 * error 1600 with "Invalid Parameters: SessionID"; exceptions from the call are sorted by type
 * into a COM code, the argument-error code or a generic error response.
 */
using System;
using System.Collections;

namespace SelriFen
{
	public class UpdateSearchIndex : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
			if (Request.HttpMethod == "POST")
			{
				Hashtable hashtable;
				
                //
            // tags : SessionID 
            //
                hashtable  = ParseXML();
              //
				bool bResult = true ;
				string strError = "";

				string sSessionID = GetHashtableString(hashtable, "SessionID"	, out bResult);
				if (!bResult) strError = "SessionID";
				
                if (strError == "")
				{
				    try
				    {
                        string strResult;
					
                        Global.RasMgr.UpdateSearchIndex(sSessionID , out strResult);

                    // strResult is written into the element as it is, so the reply holds whatever
                    // text the manager returned.
                    Response.Write("<UpdateSearchIndexOK>" + strResult + "</UpdateSearchIndexOK>" );
                }
				catch (System.Runtime.InteropServices.COMException ex)
				{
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
					strError = strError.Insert( 0, "Invalid Parameters: ");
					ResponseError("1600", strError);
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
