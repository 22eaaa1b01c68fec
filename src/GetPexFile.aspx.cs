using System;
using System.IO;

namespace SelriFen
{
    // ***********************************************************************
    public partial class GetPexFile : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {     
            // Runs first on every request, whatever the HTTP method.
            ExpirePageImmediately();

            if(Request.HttpMethod == "POST")
            { 
                //  Post Exhibit variables
                string kstrSessionID = "";
                string kstrPexFile = "";
                string kstrPexFileAttributesType = "";
                string kstrPexFileAttributesGZip = "";
                string kstrName = "";
                // All of these start empty, so a later failure leaves no null behind.
                string kstrZipCRC = "";

                bool bValid = true;
                // Compression stays off unless the GZip attribute is "true".
                bool GZip = false;

                //  Parse the XML
                //  Get the parameters
                var oHash = ParseXML();


                if(bValid)
                    kstrSessionID = GetHashtableString(oHash, "SessionID", out bValid);
                if(bValid)
                {
                    kstrPexFile = GetHashtableString(oHash, "File", out bValid);
                    if(bValid)
                    {
                        // The file name must contain no "." and no "\\", so "a.pex" and "dir\\a"
                        // are both rejected.
                        if(kstrPexFile.Contains(".") || kstrPexFile.Contains("\\"))
                            bValid = false;
                    }
                }
                if(bValid)
                {
                    kstrPexFileAttributesType = GetHashtableString(oHash, "File Attributes Type", out bValid);
                    // The type must be at least two characters, so "" and "x" fail even though the
                    // key itself was found.
                    if(kstrPexFileAttributesType.Length < 2)
                        bValid = false;
                }

                if(bValid)
                {
                    kstrPexFileAttributesGZip = GetHashtableString(oHash, "File Attributes GZip", out bValid);
                    // GZip is required, but only "true" in any letter case turns compression on.
                    if(kstrPexFileAttributesGZip.ToLower() == "true")
                        GZip = true;
                }

                if(bValid)
                    kstrName = GetHashtableString(oHash, "Name", out bValid);

                // ZipCRC is optional and is read without a flag, so it never affects bValid.
                if(bValid)
                    kstrZipCRC = GetHashtableString(oHash, "ZipCRC");

   
                // ***********************************************************************
                //  Did we find everything needed for a valid request?
                if(!bValid)
                {
                    // Headers are set only after this check, so the 1600 reply carries no
                    // attachment header.
                    ResponseError("1600");
                    return;
                }

                // ***********************************************************************
                //We configure the response here because the MSXML component, if we pass in 
                //the content-type as part of the XML would treat the BSTR as one of those.
                Response.ContentType = "application/octet-stream";
                Response.AddHeader("Content-Disposition", "attachment; filename=" + kstrPexFile);

                // zlib will give us this in 2 parts
                if(GZip)
                {
                    // The filter must wrap the output before any byte is written, so everything
                    // the component streams is compressed.
                    Response.Filter = new Ionic.Zlib.GZipStream(Response.Filter, Ionic.Zlib.CompressionMode.Compress);
                    Response.AppendHeader("Content-Encoding", "gzip");
                }

                // Inside a page, Response is the same object as HttpContext.Current.Response,
                // which the other pages use.
                IHttpResponseIStreamWrapper koWrapper = new IHttpResponseIStreamWrapper(Response);
                try
                {
                    Global.RasMgr.GetPexFile(koWrapper, kstrSessionID, kstrPexFile, kstrPexFileAttributesType, kstrName, kstrZipCRC); 
                }   //  end try COM exception block
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    // Only the low 16 bits of the HRESULT are reported: 0x80040654 becomes "1620".
                    int iErrorCode = ex.ErrorCode & 0xffff;
                    ResponseError(iErrorCode.ToString(), ex.Message);
                }   //  end catch COM exception block
                catch(System.ArgumentException ex)
                {
                    ResponseError(m_kstrArgumentException, ex.Message);
                }   //  end catch exception block
            }   //  end test for POST method
            else
            {
                ReportNotPostedToTheClient();       
            }   //  end IsPostBack
        }   //  end Page_Load()
    }   //  end public partial class GetPexFile : DRALATRAPage
}   //  end namespace SelriFen
