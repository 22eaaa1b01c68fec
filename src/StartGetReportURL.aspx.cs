/*
 * Handles a POST whose XML body carries a session, a report GUID, an options-and-filters XML
 * string and four integer settings, and passes them to Global.RasMgr.StartGetReportURL. The tags
 * are read in a fixed order through one shared bResult flag, so the first missing or non-integer
 * tag stops the remaining reads and the request ends with error 1600. On success the task ID and
 * URL from the manager come back in a StartGetReportURLOK element. A request that is not a POST
 * goes to ReportNotPostedToTheClient.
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
    public class StartGetReportURL : DRALATRAPage
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // ExpirePageImmediately runs before the method check, so it applies to POST and
            // non-POST replies alike.
            ExpirePageImmediately();

            if(Request.HttpMethod == "POST")
            {
                Hashtable hashtable;
                string strSessionID = "";
                string strReportGuid = "";
                string strOptionsFiltersXML = "";
                // Each numeric value keeps its text form beside it; the int stays 0 unless its
                // text parses.
                int nItemsPerPage = 0;
                string sItemsPerPage = "";
                int nZoomFactor = 0;
                string sZoomFactor = "";
                int nStartId = 0;
                string sStartId = "";
                int nEndId = 0;
                string sEndId = "";
                string TaskID;
                string URL;
                bool bResult;


                //
                hashtable  = ParseXML();

                //1. SessionID
                strSessionID = GetHashtableString(hashtable , "SessionID"			, out bResult);

                //2. ReportGuid
                if(bResult) strReportGuid = GetHashtableString(hashtable , "ReportGuid"	, out bResult);

                //3. OptionsFiltersXML
                if(bResult) strOptionsFiltersXML = GetHashtableString(hashtable , "OptionsFiltersXML", out bResult);


                //4. StartID
                if (bResult)
                {
                    sStartId = GetHashtableString(hashtable, "StartId", out bResult);
                    // The numeric tags must be integer text; any other text fails the check as a
                    // missing tag does.
                    bResult = bResult && int.TryParse(sStartId, out nStartId);
                }

                //5. EndID
                if (bResult)
                {
                    sEndId = GetHashtableString(hashtable, "EndId", out bResult);
                    bResult = bResult && int.TryParse(sEndId, out nEndId);
                }

                //6. Items Per page.
                if(bResult)
                {
                    sItemsPerPage = GetHashtableString(hashtable , "ItemsPerPage", out bResult);
                    bResult = bResult && int.TryParse(sItemsPerPage, out nItemsPerPage);
                }

                //7. Zoom Factor
                if(bResult)
                {
                    sZoomFactor = GetHashtableString(hashtable , "ZoomFactor", out bResult);
                    bResult = bResult && int.TryParse(sZoomFactor, out nZoomFactor);
                }

                // Every failure above ends here with the same code 1600 and no tag name; for
                // example a StartId of "12a" fails TryParse, which skips EndId through ZoomFactor
                // and lands here.
                if (!bResult)
                {
                    ResponseError("1600");
                    return;
                }

                try
                {
                    Response.ContentType = "text/xml";
                    // The four integers are cast to uint for the manager call; TaskID and URL are
                    // set only by this call and are written only if it returns without throwing.
                    Global.RasMgr.StartGetReportURL( strSessionID, strReportGuid, strOptionsFiltersXML, (uint)nStartId, (uint)nEndId,
                        (uint)nItemsPerPage, (uint)nZoomFactor, out TaskID, out URL);

                    Response.Write(string.Format( "<StartGetReportURLOK>" +
                        "<TaskID>{0}</TaskID>" + "<URL>{1}</URL>" +
                        "</StartGetReportURLOK>", TaskID, URL ));

                }

                catch(Exception ex)
                {
                    // Any exception type, not only COM ones, is reported under the DEVERROR code
                    // with its message.
                    ResponseError("DEVERROR" , ex.Message);
                }
            }

            else
            {
                ReportNotPostedToTheClient();
            }

        }

    }
}
