/*
 * Closes the case tied to the POSTed SessionID through Global.RasMgr.CloseCase and answers with an
 * empty <CloseCaseOK/> element. A missing SessionID yields error 1600 with a fixed "could not
 * parse" message instead of a list of tags. A body ParseXML could not read ends the same way,
 * because the table then holds only its ERROR entry.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using ZalsaRenTRO.DRALATRACommon;
using ZalsaRenTRO.RasMgr;
using ZalsaRenTRO.SelriFen;

namespace SelriFen
{
	public class CloseCase : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
  			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				string strSessionID = "";
				bool bContinue = true;
				// Get all the xml tags the are required
				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );

				// if they have all the required xml tags then go on
				if ( bContinue ) 
				{
					try 
					{
						Global.RasMgr.CloseCase( strSessionID );
						// The reply carries no data; the element alone signals success.
						Response.Write( "<CloseCaseOK/>" );
					} 
					catch (System.Runtime.InteropServices.COMException ex)
					{
						int iHrValue = ex.ErrorCode & 0xFFFF;
						ResponseError( iHrValue.ToString(), ex.Message );
					}
					catch (System.ArgumentException ex)
					{
						ResponseError( m_kstrArgumentException, ex.Message );
					}
					catch (System.Exception ex)
					{
						SendErrorResponse( ex.Message );
					}
				}
				else
				{
					ResponseError( "1600", "Could not parse the incoming xml document" );
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
