using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Alvaza.IxvoTro
{
	/// <summary>
	/// Connects to a network folder with the given credentials for the life of the object.
	/// </summary>
	public sealed class UseFolderWithCredentials : IDisposable
	{
        #region Constants

        /// <summary>
        /// OK and the Fail values are Win32 error codes as returned by WNetAddConnection2 and
        /// WNetCancelConnection2.
        /// </summary>
        public const int OK = 0;
        /// <summary>
        /// Indicates the connection failed due to an authentication error.
        /// </summary>
        public const int FailAuthentication = 5;

        /// <summary>
        /// Indicates the specified network path was not found.
        /// </summary>
        public const int FailNetPathNotFound = 53;

        /// <summary>
        /// Indicates the name of the resource is invalid.
        /// </summary>
        public const int FailRemoteNameInvalid = 103;

        /// <summary>
        /// Indicates that sharing violation occurs.
        /// </summary>
        public const int FailShareExists = 133;
        
        /// <summary>
        /// Indicates the password is invalid.
        /// </summary>
        public const int FailInvalidPassword = 134;

        /// <summary>
        /// Indicates the network is unavailable.
        /// </summary>
        public const int FailNoNetwork = 4642;

        /// <summary>
        /// Indicates another error.
        /// </summary>
        public const int FailOtherError = 4616;

        /// <summary>
        /// Indicates the user has already connected to the network.
        /// </summary>
        public const int FailAlreadyConnected = 1219;

        private const int RESOURCETYPE_ANY = 0;

        private const int RESOURCETYPE_DISK = 1;

        private const int RESOURCEDISPLAYTYPE_GENERIC = 3;
        #endregion

        #region Privates structures, members and functions

        /// <summary>
        /// Field order and sequential layout must match the native NETRESOURCE, and the strings
        /// marshal as pointers. Reordering fields breaks the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NetResource
        {			
			public int Scope;
			public int Type;
			public int DisplayType;
			public int Usage;
			public string LocalName;
			public string RemoteName;
			public string Comment;
			public string Provider;		
		}


		[DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(ref NetResource resource, string pwd, string user, int flags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string remote, int flags);
        #endregion

        private string remote;

        /// <summary>
        /// Initializes a new instance of the <see cref="UseFolderWithCredentials"/> class.
        /// </summary>
        /// <param name="remote"></param>
        /// <param name="domain"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public UseFolderWithCredentials(string remote, string domain, string username, string password)
        {
            // A path not starting with \\ makes no connection and leaves remote null, so Dispose
            // does nothing.
            this.remote = null;
            if (remote.StartsWith(@"\\"))
            {
				this.remote = remote;
                int result = Use(remote, domain, username, password);
                if (result != OK)
                {
                    // An existing connection to the server under other credentials is accepted.
                    // Clearing remote keeps Dispose from cancelling a connection this object did
                    // not add.
                    if (result == FailAlreadyConnected)
                    {
						this.remote = null;
                    }
                    else
                    {
                        // Any other failure throws from the constructor, so a using block never
                        // receives the instance to dispose.
                        throw new Win32Exception(result);
                    }
                }
             }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only a connection this instance added is cancelled. A failure to cancel throws out
            // of Dispose.
            if (remote != null)
            {
                int result = Close(this.remote);
                if (result != OK)
                {
                    throw new Win32Exception(result);
                }
            }
        }
        /// <summary>
        /// Uses the specified remote.
        /// </summary>
        /// <param name="remote">The remote.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public static int Use(string remote, string domain, string username, string password)
        {
            NetResource resource = new NetResource();
			resource.Type       = RESOURCETYPE_ANY;
            resource.LocalName  = null;
            resource.RemoteName = remote;
			resource.Provider   = null;
            string user = (((domain == null) || (domain.Length <= 0)) ? username : string.Format(@"{0}\{1}", domain, username));
			// A null LocalName connects without a drive letter. Flags 0 means the connection is
			// not remembered for later logons.
			return WNetAddConnection2(ref resource, password, user, 0);
        }
        /// <summary>
        /// Closes the specified remote.
        /// </summary>
        /// <param name="remote">The remote.</param>
        /// <returns></returns>
        public static int Close(string remote)
        {
            return WNetCancelConnection2(remote, 0);
        }
	}
}
