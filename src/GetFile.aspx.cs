using System;
using System.IO;

namespace SelriFen
{
    // ***********************************************************************
    public partial class GetFile : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {     
            // Runs first on every request, whatever the HTTP method, before any output is
            // produced.
            ExpirePageImmediately();

            if(Request.HttpMethod == "POST")
            { 
                bool bValid = true;
                // kstrMsg collects the names of missing parameters, each with a leading space; it
                // stays empty only when every required one was found.
                string kstrMsg = "";
                var oHash = ParseXML();

                // ***********************************************************************
                //  Get the parameters
                string kstrSessionID = GetHashtableString(oHash, "SessionID", out bValid);
                // Each check appends rather than returning, so one reply lists every missing name:
                // missing File and GZip gives " File GZip".
                if(!bValid)
                    kstrMsg = "SessionID"; 
                
                string kstrFile = GetHashtableString(oHash, "File", out bValid);
                if(!bValid)
                    kstrMsg += " File";

                string kstrFileAttributesType = GetHashtableString(oHash, "File Attributes Type", out bValid);
                if(!bValid)
                    kstrMsg += " Type";

                bool bGZip = false;
                string kstrFileAttributesGZip = GetHashtableString(oHash, "File Attributes GZip", out bValid);
                // GZip is required, but only "true" in any letter case turns compression on; any
                // other value leaves it off.
                if (bValid)   
                    bGZip = (kstrFileAttributesGZip.ToUpper() == "TRUE");
                else
                    kstrMsg += " GZip";

                // Hash is read without a validity flag, so its absence never adds to kstrMsg.
                string kstrHash = GetHashtableString(oHash, "Hash");


                // ***********************************************************************
                if(kstrMsg == "")
                {
                    //  We configure the response here because the MSXML component, if we pass in 
                    //  the content-type as part of the XML would treat the BSTR as one of those.  
                    //  The SessionID argument is required for security, and wo we just set
                    //  the content type here.  If there is a malicious attempt to access a file, 
                    //  without a session id, then we will return back an error message that won't 
                    //  this content-type.
                    Response.ContentType = "application/octet-stream";

                    // The attachment name is the File value exactly as the client sent it.
                    string kstrCDAttach = string.Format("attachment; filename={0}", kstrFile);
                    Response.AddHeader("Content-Disposition", kstrCDAttach);

                    // zlib will give us this in 2 parts
                    if(bGZip)
                    {
                        // The filter wraps the response output, so the bytes the component writes
                        // through the wrapper are compressed on the way out. It and the
                        // Content-Encoding header must be set before anything is written.
                        Response.Filter = new Ionic.Zlib.GZipStream(Response.Filter, Ionic.Zlib.CompressionMode.Compress);
                        Response.AppendHeader("Content-Encoding", "gzip");
                    }

                    IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(System.Web.HttpContext.Current.Response);
                    try
                    {
                        Global.RasMgr.GetFile(koWrapper, kstrSessionID, kstrFile, kstrFileAttributesType, kstrHash, bGZip); 
                    }   //  end try COM exception block
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // Only the low 16 bits of the HRESULT are reported: 0x80040654 becomes
                        // 0x0654, sent as "1620".
                        int iErrorCode = ex.ErrorCode & 0xffff;
                        ResponseError(iErrorCode.ToString(), ex.Message);
                    }   //  end catch COM exception block
                    catch(System.ArgumentException ex)
                    {
                        ResponseError(m_kstrArgumentException, ex.Message);
                    }   //  end catch general exception block
                }  //end if kstrMsg == ""
                else
                {
                    // With File and GZip missing the reply text is "Invalid Parameters:  File
                    // GZip", with two spaces because each name carries its own.
                    kstrMsg = kstrMsg.Insert(0, "Invalid Parameters: ");			
                    ResponseError("1600", kstrMsg);
                    return;
                } //  end if kstrMsg != ""
            }  // end test for POST method
            else
            {
                ReportNotPostedToTheClient();       
            }  //  end if not POST 
        }   //  end Page_Load()
    }   //  end public partial class GetFile : DRALATRAPage
}   //  end namespace SelriFen
