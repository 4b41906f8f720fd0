#region Using Directives

using System.Collections.Concurrent;
using System.Windows.Forms;
using Microsoft.Win32;
using UDBR;
using System.Management;
using System.Diagnostics.Contracts;

#endregion

namespace SimplesNet
{
    /// <summary>
    /// Provides a set of fields describing the current windows user and process
    /// </summary>
    public struct ProcessInformation
    {
        /// <summary>
        /// The computer username
        /// </summary>
        public string UserName;

        /// <summary>
        /// The computer domain name where the username belongs to
        /// </summary>
        public string UserDomain;

        /// <summary>
        /// The executable path where the current process corresponding to the application thread
        /// </summary>
        public string ExecutablePath;

        /// <summary>
        /// Indicates if the person currently logged is administrator
        /// </summary>
        public bool IsAdministrator;

        /// <summary>
        /// Initializes this according to the username, the domain name, the executable path and the user admin status
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userDomain"></param>
        /// <param name="executablePath"></param>
        /// <param name="isAdministrator"></param>
        public ProcessInformation(string userName, string userDomain, string executablePath, bool isAdministrator)
        {
            UserName = userName;
            UserDomain = userDomain;
            ExecutablePath = executablePath;
            IsAdministrator = isAdministrator;
        }
    }



}
