/*
 * Handles a POSTed XML request for a report navigation pane. It reads the session, report GUID,
 * numeric ids, colors and flags from the parsed hashtable and stops at the first missing or
 * non-numeric required value. It then streams the pane built by Global.RasMgr.GetReportNavPane
 * straight into the HTTP response as text/xml. Each required read is gated on bValid, so once one
 * fails the later reads are skipped and the request ends with error 1600. Optional values keep the
 * defaults set up front when their keys are absent, and any exception from the manager call is
 * reported as DEVERROR.
 */
using System;

namespace SelriFen
{
    // ***********************************************************************
    public partial class GetReportNavPane : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {     
            ExpirePageImmediately();

            // Requests made with any other HTTP method only get ReportNotPostedToTheClient.
            if(Request.HttpMethod == "POST")
            {       
                var oHash = ParseXML();
                string kstrSessionID = "";
                string kstrReportGuid = "";
                int iIssueID = 0;
                int iReportNavType = 0;
                int iParentType = 0;
                int iDocType = 0;
                // The -1 defaults are placeholders: each is overwritten when its required value
                // parses, and the request is rejected otherwise.
                int iDocID = -1;
                int iGroupIndex = -1;
                int iAnnotType = -1;
                ulong iIssueColor = 0;
                ulong iQuickMarkColor = 0;
                // This default is used only when the optional SearchHilite key is absent. It fits
                // in 32 bits, so the later uint cast keeps it unchanged.
                ulong iSearchHiliteColor = 11842740;
                ulong iAutoTagColor = 0;
                bool bValid = true;
                bool bConflateFlag = false;
                bool bShowIssueNumbering = false;
                // Stays true when the optional ExtractImageText key is absent.
                bool bExtractImageText = true;

                //  SessionID - always required
                if(bValid)
                    kstrSessionID = GetHashtableString(oHash, "SessionID", out bValid);
   
                //  ReportGuid - always required
                if(bValid)
                    kstrReportGuid = GetHashtableString(oHash, "ReportGuid", out bValid);                        
        
                //  IssueID - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "IssueId", out bValid);
                    // TryParse overwrites the flag from the lookup, so this step passes only if
                    // the text parses as an int; for example "12" passes and "12a" fails.
                    bValid = int.TryParse(kstrVal, out iIssueID);                            
                }
                //  ReportNavType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "ReportNavType", out bValid);
                    bValid = int.TryParse(kstrVal, out iReportNavType);                            
                }
                //  DocumentType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "DocumentType", out bValid);
                    bValid = int.TryParse(kstrVal, out iDocType);                            
                }

                //  DocID - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "DocID", out bValid);
                    bValid = int.TryParse(kstrVal, out iDocID);                            
                }

                //  GroupIndex - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "GroupIndex", out bValid);
                    bValid = int.TryParse(kstrVal, out iGroupIndex);
                }

                //  AnnotType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "AnnotType", out bValid);
                    bValid = int.TryParse(kstrVal, out iAnnotType);
                }

                //  ParentType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "ParentType", out bValid);
                    bValid = int.TryParse(kstrVal, out iParentType);
                }

                //  ShowIssueNumbering - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "ShowIssueNumbering", out bValid);
                    int iShowIssueNumbering;
                    bValid = int.TryParse(kstrVal, out iShowIssueNumbering);
                    // Any nonzero integer turns numbering on, so "2" gives true and "0" gives
                    // false.
                    bShowIssueNumbering = (iShowIssueNumbering != 0);
                }
                //  Issue Color - always required
                if(bValid)
                    bValid = ulong.TryParse(GetHashtableString(oHash, "Colors Attributes Issue", out bValid), out iIssueColor);
  
                //  AutoTag Color - always required
                if(bValid)
                    bValid = ulong.TryParse(GetHashtableString(oHash, "Colors Attributes AutoTag", out bValid), out iAutoTagColor);

                //  QuickMark Color - always required
                if(bValid)
                    bValid = ulong.TryParse(GetHashtableString(oHash, "Colors Attributes QuickMark", out bValid), out iQuickMarkColor);

                //  SearchHilite Color - not always required
                if(bValid)
                {
                    bool bFlag;
                    string kstrVal;
                    bFlag = true;
                    // The lookup result goes to bFlag, not bValid, so a missing key keeps the
                    // default without failing the request. A present value goes through
                    // ulong.Parse, which throws on non-numeric text instead of returning false.
                    kstrVal = GetHashtableString(oHash, "Colors Attributes SearchHilite", out bFlag);
                    if(bFlag)   //  Ignore the error, value is not required
                        iSearchHiliteColor = ulong.Parse(kstrVal);
                }
                //  ConflateFlag - always required
                if(bValid)
                {
                    int iConflateFlag;
                    // This overload gives no success flag, so only TryParse decides validity. The
                    // flag is then true for any nonzero value.
                    bValid = int.TryParse(GetHashtableString(oHash, "ConflateFlag"), out iConflateFlag);
                    bConflateFlag = (iConflateFlag != 0);
                }

                //  SearchHilite Color - not always required
                if(bValid)
                {
                    bool bFlag;
                    string kstrVal;
                    bFlag = true;
                    // Reads the same optional key as the block above, so the stored color is the
                    // same parse of the same text.
                    kstrVal = GetHashtableString(oHash, "Colors Attributes SearchHilite", out bFlag);
                    if(bFlag)   //  Ignore the error, value is not required
                        iSearchHiliteColor = ulong.Parse(kstrVal);
                }
    
                //  ExtractImageText - not always required
                if(bValid)
                {
                    bool bFlag;
                    string kstrVal;
                    bFlag = true;
                    kstrVal = GetHashtableString(oHash, "ExtractImageText", out bFlag);
                    // A present value must be an integer; nonzero means true, so "0" turns
                    // extraction off.
                    if(bFlag)   //  Ignore the error, value is not required
                        bExtractImageText = (int.Parse(kstrVal) != 0);
                }
                //  Did we find everything needed for a valid request?
                if(!bValid)
                {
                    // One generic code covers every validation failure, without naming the field
                    // that failed.
                    ResponseError("1600");
                    return;
                }
                
                // Wraps the live response so the manager writes its output directly to the client.
                // The wrapper's Write throws once the client has disconnected.
                IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(System.Web.HttpContext.Current.Response);
                try
                {
                    // Set before the call so the header is in place before any bytes are streamed.
                    Response.ContentType = "text/xml";
                    // The int and ulong values are cast unchecked to uint. A negative int such as
                    // -1 becomes 4294967295, and a color above 4294967295 keeps only its low 32
                    // bits.
                    Global.RasMgr.GetReportNavPane(koWrapper, kstrSessionID, kstrReportGuid, (uint)iIssueID, (uint)iReportNavType, (uint)iParentType, (uint)iDocType, (uint)iDocID, 
                        (uint)iGroupIndex, (uint)iAnnotType, (uint)iIssueColor, (uint)iAutoTagColor, (uint)iQuickMarkColor, (uint)iSearchHiliteColor, bConflateFlag, bShowIssueNumbering, bExtractImageText);
                }   //  end try exception block
                catch(Exception ex)
                {
                    // Every exception type lands here, so COM failures are reported as DEVERROR
                    // with their message rather than as a numeric code.
                    ResponseError("DEVERROR", ex.Message);
                }   //  end catch general exception block
            }
            else
            {
                ReportNotPostedToTheClient();
            }   //  end if not POST
        }   //  end Page_Load()
    }   //  end public partial class GetReportNavPane : DRALATRAPage
} // end namespace SelriFen
