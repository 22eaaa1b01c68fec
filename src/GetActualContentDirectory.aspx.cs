/*
 * Resolves the content directory for a navId within a session by calling
 * Global.RasMgr.GetActualContentDirectory. It replies with the returned path inside
 * <GetActualContentDirectoryOk>. SessionID and navId are both required, and any that are absent
 * are named in a single 1600 error. COM, argument and other failures each map to their own Error
 * number.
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
	public class GetActualContentDirectory : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				bool bContinue = true;
				string strMissingXMLTags = "";

				// Get all the xml tags the are required
				string strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if( !bContinue ) strMissingXMLTags = "SessionID";

				// Keys are the element names exactly as sent, and the Hashtable compares them
				// case-sensitively, so a NavId element counts as missing.
				string strNavId = GetHashtableString( hashtable, "navId", out bContinue );
				if( !bContinue ) strMissingXMLTags += " navId";				

				// if they have all the required xml tags then go on
				if ( strMissingXMLTags == "" )
				{
					try 
					{
						string strContentPath;
						Global.RasMgr.GetActualContentDirectory( strSessionID, strNavId, out strContentPath );
					
						string strGetActualContentDirectoryOk = 
							string.Format(
							"<GetActualContentDirectoryOk>{0}</GetActualContentDirectoryOk>",
							strContentPath);

						Response.Write( strGetActualContentDirectoryOk );		

					} 
					catch (System.Runtime.InteropServices.COMException ex)
					{
						// The number sent is only the low word of the COM HRESULT.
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
					strMissingXMLTags = strMissingXMLTags.Insert( 0, "Invalid Parameters: " );
					ResponseError( "1600", strMissingXMLTags );
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
