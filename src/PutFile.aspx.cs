using System;

namespace SelriFen
{
    //   ***********************************************************************
    //   *  If you send gzip'd data, then it can't be reset.  It then pulls
    //   *  the file from the stream.  Used to save temporary files and then
    //   *  commit them to the database.
    //   ***********************************************************************
    public partial class PutFile : DRALATRAPage
    {
        // ***********************************************************************
        protected void Page_Load(object sender, EventArgs e)
        {       
            // Runs first on every request, whatever the HTTP method.
            ExpirePageImmediately();

            if(Request.HttpMethod == "POST")
            { 
                // kstrMsg collects missing names, each with a leading space; it stays empty only
                // when every required one was found.
                string kstrMsg = "";
                
                //  Get the name of the file. If there is no file name tag, 
                //  then return back an error.
                string kstrSessionID = Request.Params["SessionID"];
                // Parameters come from Request.Params rather than ParseXML, because the request
                // body carries the file bytes.
                if(kstrSessionID == null)
                    kstrMsg = "SessionID";
                
                string kstrFileName = Request.Params["FileName"];
                if(kstrFileName == null)
                    kstrMsg += " FileName";
                   
                //  Get the type of the file. This is the file extension.
                //  If there is no file type tag, then return back an error.
                string kstrFileType = Request.Params["FileType"];
                if(kstrFileType == null)
                    kstrMsg += " FileType";

                //  Get the GZip attribute
                bool bGZip = false;
   
                // GZip is required, but only "true" in any letter case turns decompression on.
                string kstrGZip = Request.Params["GZip"];
                if (kstrGZip != null)
                    bGZip = (kstrGZip.ToUpper() == "TRUE");
                else
                    kstrMsg += " GZip";
            
                // Hash is optional, and a missing value is sent to the component as "".
                string kstrHash = Request.Params["Hash"];
                if(kstrHash == null)
                    kstrHash = "";

                //  Did we find everything needed for a valid request?
                if(kstrMsg == "")
                {
                    // Request.Filter must be set before InputStream is first read, or the body
                    // reaches the component still compressed.
                    if(bGZip)
                        Request.Filter = new Ionic.Zlib.GZipStream(Request.Filter, Ionic.Zlib.CompressionMode.Decompress);

                    IStreamWrapper koWrapper = null;
                    try
                    {
                        koWrapper = new IStreamWrapper(System.Web.HttpContext.Current.Request.InputStream);
                        Global.RasMgr.PutFile(koWrapper, kstrSessionID, kstrFileName, kstrFileType, kstrHash, bGZip); 
                        // FileUploadOK is written only after PutFile returns without throwing.
                        Response.Write("<FileUploadOK/>");
                    }   //  end try exception block
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // Only the low 16 bits of the HRESULT are reported: 0x80040654 becomes
                        // "1620".
                        int iErrorCode = ex.ErrorCode & 0xffff;
                        ResponseError(iErrorCode.ToString(), ex.Message);
                    }   //  end catch COM exception block
                    catch(System.ArgumentException ex)
                    {
                        ResponseError(m_kstrArgumentException, ex.Message);
                    }   //  end catch general exception block
                    catch (Exception ex)
                    {
                        SendErrorResponse(ex.Message);
                    }   //  end catch general exception block
                }  //end if kstrMsg == ""
                else
                {
                    // With FileType and GZip missing, the reply text is "Invalid Parameters:
                    // FileType GZip".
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
    }   // end public partial class PutFile : DRALATRAPage
}   //  end namespace SelriFen
