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

            if(Request.HttpMethod == "POST")
            {       
                var oHash = ParseXML();
                string kstrSessionID = "";
                string kstrReportGuid = "";
                int iIssueID = 0;
                int iReportNavType = 0;
                int iParentType = 0;
                int iDocType = 0;
                int iDocID = -1;
                int iGroupIndex = -1;
                int iAnnotType = -1;
                ulong iIssueColor = 0;
                ulong iQuickMarkColor = 0;
                ulong iSearchHiliteColor = 11842740;
                ulong iAutoTagColor = 0;
                bool bValid = true;
                bool bConflateFlag = false;
                bool bShowIssueNumbering = false;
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
                    iIssueID = int.Parse(kstrVal);                            
                }
                //  ReportNavType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "ReportNavType", out bValid);
                    iReportNavType = int.Parse(kstrVal);                            
                }
                //  DocumentType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "DocumentType", out bValid);
                    iDocType = int.Parse(kstrVal);                            
                }

                //  DocID - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "DocID", out bValid);
                    iDocID = int.Parse(kstrVal);                            
                }

                //  GroupIndex - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "GroupIndex", out bValid);
                    iGroupIndex = int.Parse(kstrVal);
                }

                //  AnnotType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "AnnotType", out bValid);
                    iAnnotType = int.Parse(kstrVal);
                }

                //  ParentType - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "ParentType", out bValid);
                    iParentType = int.Parse(kstrVal);
                }

                //  ShowIssueNumbering - always required
                if(bValid)
                {
                    string kstrVal = GetHashtableString(oHash, "ShowIssueNumbering", out bValid);
                    bShowIssueNumbering = (int.Parse(kstrVal) != 0);
                }
                //  Issue Color - always required
                if(bValid)
                    iIssueColor = ulong.Parse(GetHashtableString(oHash, "Colors Attributes Issue", out bValid));
  
                //  AutoTag Color - always required
                if(bValid)
                    iAutoTagColor = ulong.Parse(GetHashtableString(oHash, "Colors Attributes AutoTag", out bValid));

                //  QuickMark Color - always required
                if(bValid)
                    iQuickMarkColor = ulong.Parse(GetHashtableString(oHash, "Colors Attributes QuickMark", out bValid));

                //  SearchHilite Color - not always required
                if(bValid)
                {
                    bool bFlag;
                    string kstrVal;
                    bFlag = true;
                    kstrVal = GetHashtableString(oHash, "Colors Attributes SearchHilite", out bFlag);
                    if(bFlag)   //  Ignore the error, value is not required
                        iSearchHiliteColor = ulong.Parse(kstrVal);
                }
                //  ConflateFlag - always required
                if(bValid)
                    bConflateFlag = (int.Parse(GetHashtableStringEx(oHash, "ConflateFlag")) != 0);

                //  SearchHilite Color - not always required
                if(bValid)
                {
                    bool bFlag;
                    string kstrVal;
                    bFlag = true;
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
                    if(bFlag)   //  Ignore the error, value is not required
                        bExtractImageText = (int.Parse(kstrVal) != 0);
                }
                //  Did we find everything needed for a valid request?
                if(!bValid)
                {
                    ResponseError("1600");
                    return;
                }
                
                IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(System.Web.HttpContext.Current.Response);
                try
                {
                    Response.ContentType = "text/xml";
                    Global.RasMgr.GetReportNavPane(koWrapper, kstrSessionID, kstrReportGuid, (uint)iIssueID, (uint)iReportNavType, (uint)iParentType, (uint)iDocType, (uint)iDocID, 
                        (uint)iGroupIndex, (uint)iAnnotType, (uint)iIssueColor, (uint)iAutoTagColor, (uint)iQuickMarkColor, (uint)iSearchHiliteColor, bConflateFlag, bShowIssueNumbering, bExtractImageText);
                }   //  end try exception block
                catch(Exception ex)
                {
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
