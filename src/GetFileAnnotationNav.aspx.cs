using System;
using System.IO;

namespace SelriFen
{
    // ***********************************************************************
    public partial class GetFileAnnotationNav : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {     
            // Runs first on every request, whatever the HTTP method.
            ExpirePageImmediately();

            if(Request.HttpMethod == "POST")
            { 
                // get the posted xml
                var oHash = ParseXML();

                string kstrSessionID = "";
                string kstrFileName = "";
                string kstrFileType = "";
                int iFileID = 0;
                string kstrExtractImageText = "";

                // Each read below runs only while bValid is still true, so the first failure skips
                // all later reads.
                bool bValid = true;

                //  SessionID - always required
                if(bValid)
                    kstrSessionID = GetHashtableString(oHash, "SessionID", out bValid);

                //  File Name - always required
                if(bValid)
                {
                    kstrFileName = GetHashtableString(oHash, "File", out bValid);
                    // The file name must contain no "." and no "\\", so "a.txt" and "dir\\a" are
                    // both rejected with 1600.
                    if(bValid)
                    {
                        // sanity check
                        if(kstrFileName.Contains(".") || kstrFileName.Contains("\\"))
                            bValid = false;
                    }
                }

                //  File Type - always required
                if(bValid)
                    kstrFileType = GetHashtableString(oHash, "File Attributes Type", out bValid);
                    

                //  File ID - always required
                if(bValid)
                    bValid = int.TryParse(GetHashtableString(oHash, "File Attributes ID", out bValid), out iFileID);
              
                //  ExtractImageText - not always required
                bool bExtractImageText = true;
                // ExtractImageText is optional. When absent it stays true. When present it must be
                // integer text, where 0 means false and any other value means true.
                if(bValid)
                {
                    bool bFlag;
                    string kstrVal;
                    bFlag = true;
                    // bFlag is kept separate so that a missing optional value never clears bValid.
                    kstrVal = GetHashtableString(oHash, "ExtractImageText", out bFlag);
                    if(bFlag)   //  Ignore the error, value is not required
                        bExtractImageText = (int.Parse(kstrVal) != 0);
                }
                //  end  ExtractImageText - not always required
  
                // ***********************************************************************
                //  Did we find everything needed for a valid request?
                if(!bValid)
                {
                    // Every missing or malformed field gives the same code 1600, with no detail
                    // about which one failed.
                    ResponseError("1600");
                    return;
                }
                
                IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(System.Web.HttpContext.Current.Response);
                try
                {
                    // The content type is set before the component writes. On failure,
                    // ResponseError produces the reply instead.
                    Response.ContentType = "text/xml";
                    Global.RasMgr.GetFileAnnotationNav(koWrapper, kstrSessionID, iFileID, kstrFileName, kstrFileType, kstrExtractImageText, bExtractImageText);
                }   //  end try exception block
                catch(Exception ex)
                {
                    // Every exception, COM failures included, is reported as DEVERROR with its
                    // message; no HRESULT code is extracted here.
                    ResponseError("DEVERROR", ex.Message);
                }   //  end catch general exception block
            }
            else
            {
                ReportNotPostedToTheClient();
            }   //  end if not POST
        }   //  end Page_Load()
    } // end public partial class GetFileAnnotationNav : DRALATRAPage
} // end namespace SelriFen
