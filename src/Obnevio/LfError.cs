using System;
using System.Resources;
using System.Globalization;

namespace Obnevio
{
    /// <summary>
    /// Error class for Repository Access (LfRo) errors
    /// </summary>
    public class LfError
    {
        /// <summary>
        /// Created on first use from the embedded resource Obnevio.LfError in this assembly, so
        /// that name must match the resource file.
        /// </summary>
        private static ResourceManager m_RM;

        static ResourceManager ResourceManager
        {
            get
            {
                if (m_RM == null)
                {
                    m_RM = new ResourceManager("Obnevio.LfError", typeof(LfError).Assembly);
                }
                return m_RM;
            }
        }

        /// <summary>
        /// Null makes each lookup fall back to the thread's CurrentUICulture.
        /// </summary>
        private static CultureInfo culture = null;

        /// <summary>
        /// Gets or sets the CultureInfo for the client side error library. By
        /// default this is set to the <see cref="CultureInfo.CurrentUICulture"/>.
        /// </summary>
        /// <value>The culture.</value>
        public static CultureInfo Culture
        {
            get { return LfError.culture; }
            set { LfError.culture = value; }
        }

        /// <summary>
        /// Gets the client side error message string for the given error code.
        /// </summary>
        /// <param name="errorcode">The error code whose description will be returned.</param>
        /// <returns>The client side error message string or <see cref="String.Empty"/> if not found.</returns>
        public static string GetErrorString(LfErrorEnum errorcode)
        {
            // A value with no LfErrorEnum member gives a null name. The exception that follows, or
            // one from a missing resource file, is swallowed and String.Empty is returned.
            string strErrorCode = Enum.GetName(typeof(LfErrorEnum), errorcode);
            try{return(ResourceManager.GetString(strErrorCode.ToString(), Culture));}
            catch(Exception){};
            return(String.Empty);
        }


        /// <summary>
        /// Gets the client side error message string for the given error code.
        /// </summary>
        /// <param name="errorcode">The error code whose description will be returned.</param>
        /// <returns>The client side error message string or <see cref="String.Empty"/> if not found.</returns>
        public static string GetErrorString(int errorcode)
        {
            // The raw number is matched against LfErrorEnum values. LFSOException passes codes
            // that already have the facility base removed.
            string strErrorCode = Enum.GetName(typeof(LfErrorEnum), errorcode);
            try{return(ResourceManager.GetString(strErrorCode.ToString(), Culture));}
            catch(Exception){};
            return(String.Empty);
        }
    }
}
