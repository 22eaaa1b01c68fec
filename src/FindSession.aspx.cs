/*
 * Looks up the user and case a session belongs to. The POSTed SessionID goes to
 * Global.RasMgr.FindSession, and the two unsigned IDs come back as UserId and CaseId children of
 * <FindSessionOK>. A missing SessionID uses the one-argument ResponseError, which supplies the
 * 1600 "could not parse" text.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using ZalsaRenTRO.DRALATRACommon;
using ZalsaRenTRO.RasMgr;
using System.Xml;
using ZalsaRenTRO.SelriFen;


namespace SelriFen
{
	public class FindSession : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
  			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();
				bool bContinue = true;

				// Get all the xml tags the are required
				string strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );

				// if they have all the required xml tags then go on
				if ( bContinue == true ) 
				{
					try 
					{
						uint uiUserId;
						uint uiCaseId;
						Global.RasMgr.FindSession( strSessionID, out uiUserId, out uiCaseId );
						
						// The reply is built with an ASCII XmlWriter directly on the output
						// stream, and Close completes the element.
						XmlWriter xmlwriter = new XmlTextWriter( System.Web.HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);
						xmlwriter.WriteStartElement( "FindSessionOK" );
						xmlwriter.WriteElementString( "UserId", uiUserId.ToString() );
						xmlwriter.WriteElementString( "CaseId", uiCaseId.ToString() );
						xmlwriter.WriteEndElement();
						xmlwriter.Close();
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
					ResponseError( "1600" );
				}
			}
			else
			{

				ReportNotPostedToTheClient();
			}
		}
	}
}
