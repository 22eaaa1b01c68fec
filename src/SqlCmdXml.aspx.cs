/*
 * Runs the SQL text from the POSTed XML through Global.RasMgr.SqlCmdXml, which receives a wrapper
 * around the response with content type text/xml. SessionID, Sql and Hash are required, and any
 * missing one gives error 1600 with a fixed message. AdminDB is a presence flag passed on as
 * bIsAdminDB.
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
	public class SqlCmdXml : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
        
			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				string strSessionID = "";
				bool bIsAdminDB = false;
				string strSQL = "";
				string strHash = "";

				bool bContinue = true;

				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				// Only the key's presence counts, so <AdminDB/>, <AdminDB>0</AdminDB> and
				// <AdminDB>false</AdminDB> all set the flag.
				if ( bContinue && hashtable.Contains( "AdminDB" ) ) 
				{
					 bIsAdminDB= true;
				}
				if ( bContinue ) strSQL = GetHashtableString( hashtable, "Sql", out bContinue );
				if ( bContinue ) strHash = GetHashtableString( hashtable, "Hash", out bContinue );

				if ( bContinue == false )
				{
					ResponseError( "1600", "Could not parse the incoming xml document" );
					return;
				}

				try
				{
					IHttpResponseIStreamWrapper oWrapper = new IHttpResponseIStreamWrapper( System.Web.HttpContext.Current.Response );

					Response.ContentType="text/xml";

					Global.RasMgr.SqlCmdXml( oWrapper, strSessionID, bIsAdminDB, strSQL, strHash );
				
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
