/*
 * Starts a search-result count for a report. SessionID, ReportGuid and OptionsFiltersXML are read
 * in that order, stopping at the first missing one with error 1600.
 * Global.RasMgr.GetSearchResultCount then returns a task ID, which is sent back inside
 * <GetSearchCountOK><TaskID>.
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
	public class GetSearchCount : DRALATRAPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();

			if( Request.HttpMethod == "POST" )
			{
				Hashtable hashtable = ParseXML();

				string strSessionID = "";
				string strOptionsFiltersXML = "";
				bool bContinue = true;
				string strReportGuid = "";
				string strTaskID = "";

				if ( bContinue ) strSessionID = GetHashtableString( hashtable, "SessionID", out bContinue );
				if ( bContinue ) strReportGuid = GetHashtableString( hashtable, "ReportGuid", out bContinue );
				if ( bContinue ) strOptionsFiltersXML = GetHashtableString( hashtable, "OptionsFiltersXML", out bContinue );

				if ( bContinue == false )
				{
					ResponseError( "1600" );
					return;
				}

				try
				{
					// The content type is text/xml before the call, and every exception then
					// becomes an Error reply numbered "DEVERROR".
					Response.ContentType="text/xml";
					Global.RasMgr.GetSearchResultCount( strSessionID, strOptionsFiltersXML, strReportGuid, out strTaskID );
					Response.Write( string.Format("<GetSearchCountOK><TaskID>{0}</TaskID></GetSearchCountOK>", strTaskID));
				}
				catch( System.Exception exec )
				{
					ResponseError( "DEVERROR", exec.Message );
				}
			}
			else
			{
				ReportNotPostedToTheClient();
			}
		}
	}
}
