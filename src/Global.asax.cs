// ***********************************************************************
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Web;
using DRALATRAComLib;

namespace SelriFen
{
    // ***********************************************************************
    public partial class Global : System.Web.HttpApplication
    {
        // ***********************************************************************
        // ***********************************************************************
        private static DRALATRAMgr m_koRasMgr;
        // ***********************************************************************
        public static DRALATRAMgr RasMgr
        {
            // This is null before Application_Start has run and after Application_End.
            get { return m_koRasMgr; }
        }

        // ***********************************************************************
        protected void Application_Start(object sender, EventArgs e)
        {
            try
            {
                //  We are now going to modify the default behavior of the ASP.NET environment.
                //  Currently, if you drop an assembly in the /bin folder of a virtual directory
                //  or it you simply modify or save over the web.config file, it will cause all 
                //  requests to be "recycled" which basically stops the current app domain and
                //  recycles it. This has a similar effect as the recycle settings in IIS. This
                //  kills everything and recycles, which is not what you want or we want.

                // Call our method to fix the issue.
                FixAppDomainRestartWhenTouchingFiles();

                // We are going to call 2 .NET framework funtions, that take string arguements
                // so we cannot send back a null string.
                string strRASRepositoryLocation = ConfigurationManager.AppSettings["RASRepositoryLocation"];
                // An empty string is substituted so that SetRASConfigEx never receives null.
                if(String.IsNullOrEmpty(strRASRepositoryLocation))
                    strRASRepositoryLocation = "";

                string strRASRepositoryDBName = ConfigurationManager.AppSettings["RASRepositoryDBName"];
                if(String.IsNullOrEmpty(strRASRepositoryDBName))
                    strRASRepositoryDBName = "";

                string strRASTempPath = ConfigurationManager.AppSettings["RASTempPath"];
                // The temp path falls back to the system temp folder. It must be normalised before
                // the log file default below is built from it.
                if(String.IsNullOrEmpty(strRASTempPath))
                    strRASTempPath = System.IO.Path.GetTempPath();
                // This guarantees a trailing backslash, so file names can be appended: "C:\\Temp"
                // becomes "C:\\Temp\\".
                if(!strRASTempPath.EndsWith("\\"))
                    strRASTempPath += "\\";

                string strRASLogFile = ConfigurationManager.AppSettings["RASLogFile"];
                // The default log file follows from the normalised temp path, for example
                // "C:\\Temp\\RAS.log".
                if(String.IsNullOrEmpty(strRASLogFile))
                    strRASLogFile = strRASTempPath + "RAS.log";

                string strRASLogLevelFile = ConfigurationManager.AppSettings["RASLogLevelFile"];
                if(String.IsNullOrEmpty(strRASLogLevelFile))
                    strRASLogLevelFile = "";

                string strRASNoiseWordsFile = ConfigurationManager.AppSettings["RASNoiseWordsFile"];
                if(String.IsNullOrEmpty(strRASNoiseWordsFile))
                    strRASNoiseWordsFile = "";

                string strRAReportPath = ConfigurationManager.AppSettings["RASReportPath"];
                if(String.IsNullOrEmpty(strRAReportPath))
                    strRAReportPath = "";
                // This runs even when the setting is absent, so an unset report path reaches the
                // component as "\\".
                if(!strRAReportPath.EndsWith("\\"))
                    strRAReportPath += "\\";

                string strRASUserName = ConfigurationManager.AppSettings["RASUserName"];
                if(String.IsNullOrEmpty(strRASUserName))
                    strRASUserName = "";

                bool bNavPaneShouldExtractTextForImages = true;
                string strNavPaneShouldExtractTextForImages = ConfigurationManager.AppSettings["NavPaneShouldExtractTextForImages"];
                // When the setting is absent, the value stays true. When present it must be
                // integer text, where 0 means false. Non-integer text throws from int.Parse and
                // aborts startup.
                if(!String.IsNullOrEmpty(strNavPaneShouldExtractTextForImages))
                    bNavPaneShouldExtractTextForImages = (int.Parse(strNavPaneShouldExtractTextForImages) != 0);

                // These few lines of code are the per-installed components that we need
                // to instantiate so that the rest of the application will work without
                // error.

                //  We need to instantiate the DRALATRAMgr component here so that it is persisted
                //  throughout the lifetime of this application.  We create and use it throughout
                //  the life of the application and don't wish to incur the overhead of 
                //  re-creating it.
                m_koRasMgr = new DRALATRAMgr();

                // This one instance is configured once and is shared by every request through
                // Global.RasMgr.
                m_koRasMgr.SetRASConfigEx(strRASRepositoryLocation,
                                           strRASRepositoryDBName,
                                           strRASTempPath,
                                           strRASLogFile,
                                           strRASLogLevelFile,
                                           strRASNoiseWordsFile,
                                           strRAReportPath,
                                           strRASUserName,
                                           bNavPaneShouldExtractTextForImages);

            }
            catch(Exception)
            {
                // A bare throw keeps the original stack trace, and the failure propagates out of
                // Application_Start.
                throw;
            }  //  end init exception block
        }  //  end Application_Start()

        // ***********************************************************************
        protected void Application_End(object sender, EventArgs e)
        {
            // Releases the shared instance so that RasMgr returns null from here on.
            m_koRasMgr = null;
        }

        // ***********************************************************************
        private void FixAppDomainRestartWhenTouchingFiles()
        {
            // Demand throws SecurityException when the application lacks Unrestricted hosting
            // permission. Startup then continues with the default file monitoring.
            try
            {
                // we need to assert unrestricted or we will get a security exception
                // running with the vault production account
                new System.Web.AspNetHostingPermission(System.Web.AspNetHostingPermissionLevel.Unrestricted).Demand();
            }
            catch (System.Security.SecurityException)
            {
                return;
            }

            // First we need to get the file monitor object
            System.Reflection.PropertyInfo fcmInfo = typeof(System.Web.HttpRuntime).GetProperty("FileChangesMonitor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            // GetProperty returns null when no such property exists, and directory monitoring is
            // then left as it is.
            if(fcmInfo == null)
                return;
            object oFCM = fcmInfo.GetValue(null, null);


            // Now we need to get the _dirMonSubdirs field of the FCM object
            System.Reflection.FieldInfo dmsInfo = oFCM.GetType().GetField("_dirMonSubdirs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance);
            // These members are non-public runtime internals reached by name, so the strings must
            // match exactly.
            object oDirMonSubdirs = dmsInfo.GetValue(oFCM);

            // Now we need to get the StopMonitoring method on the _dirMonSubdirs object and call it
            System.Reflection.MethodInfo smInfo = oDirMonSubdirs.GetType().GetMethod("StopMonitoring", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Per the comments above, stopping subdirectory monitoring keeps file changes there
            // from recycling the app domain.
            smInfo.Invoke(oDirMonSubdirs, new object[] {});
        }   //  end FixAppDomainRestartWhenTouchingFiles()
    }   //  end public partial class Global : System.Web.HttpApplication
}   //  end namespace SelriFen
