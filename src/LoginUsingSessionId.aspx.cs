/*
 * Logs in against an existing session. Seven tags must all be present: the LoginUsingSessionID
 * marker, then SessionID, RasID, RasPwd, ClientApplication, AccessToken and ClientMachine.
 * Global.RasMgr.LoginUsingSessionId takes all but the marker and returns an encrypted session ID
 * and a timeout. These are written back as SessionID and SessionTimeout children of
 * <LoginUsingSessionIDOK>.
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
	public class LoginUsingSessionId : DRALATRAPage
	{		
		protected void Page_Load(object sender, System.EventArgs e)
		{
  			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();
				bool bContinue = true;

				// Get all the xml tags the are required
				string strSessionID = "";
				string strRasID = "";
				string strRasPwd = "";
				string strClientApplication = "";
				string strAccessToken = "";
				string strClientMachine = "";

				// The marker's text is not passed on; only its presence matters. Once any lookup
				// fails, the remaining lookups are skipped.
				string strLoginUsingSessionID = GetHashtableString( hashtable, "LoginUsingSessionID", out bContinue );
				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if ( bContinue ) strRasID = GetHashtableString( hashtable, "RasID", out bContinue );
				if ( bContinue ) strRasPwd = GetHashtableString( hashtable, "RasPwd", out bContinue );
				if ( bContinue ) strClientApplication = GetHashtableString( hashtable, "ClientApplication", out bContinue );
				if ( bContinue ) strAccessToken = GetHashtableString( hashtable, "AccessToken", out bContinue );
				if ( bContinue ) strClientMachine = GetHashtableString( hashtable, "ClientMachine", out bContinue );

				if ( bContinue == false )
				{
					// All missing tags share this one message, so the reply does not say which tag
					// was absent.
					ResponseError( "1600", "Could not parse the incoming xml document" );
					return;
				}

				string strEncryptedSessionID;
				uint uiSessionTimeout = 0;

				try
				{
					// The argument order differs from the read order: AccessToken is passed before
					// ClientApplication and ClientMachine.
					Global.RasMgr.LoginUsingSessionId( 
						strSessionID,
						strRasID,
						strRasPwd,
						strAccessToken,
						strClientApplication,
						strClientMachine,
						out strEncryptedSessionID,
						out uiSessionTimeout );
					
					// The reply is built with an ASCII XmlWriter on the output stream and
					// completed by Close.
					XmlWriter xmlwriter = new XmlTextWriter( System.Web.HttpContext.Current.Response.OutputStream, System.Text.Encoding.ASCII);
					xmlwriter.WriteStartElement( "LoginUsingSessionIDOK" );
					xmlwriter.WriteElementString( "SessionID", strEncryptedSessionID );
					xmlwriter.WriteElementString( "SessionTimeout", uiSessionTimeout.ToString() );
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

				ReportNotPostedToTheClient();
			}
		}
	}
}
