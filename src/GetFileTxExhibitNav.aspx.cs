using System;
using System.IO;

namespace SelriFen
{
    // ***********************************************************************
    public partial class GetFileTXExhibitNav : DRALATRAPage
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
                string kstrNavType = "";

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
                    // The content type is set before the component writes its XML into the
                    // response through the wrapper.
                    Response.ContentType = "text/xml";
                    Global.RasMgr.GetFileTxExhibitNav(koWrapper, kstrSessionID, iFileID, kstrFileName, kstrFileType, kstrNavType);
                }   //  end try exception block
                catch(Exception ex)
                {
                    // Every exception, COM failures included, is reported as DEVERROR with its
                    // message.
                    ResponseError("DEVERROR", ex.Message);
                }   //  end catch general exception block
            }   //  end if POST
            else
            {
                ReportNotPostedToTheClient();
            }   //  end if not POST

        }   //  end Page_Load()
    }   //  end public partial class GetFileTXExhibitNav : DRALATRAPage
} //  end namespace SelriFen
