/*
 * Makes the current thread act as another Windows account. StartImpersonation logs the account on,
 * duplicates its token and impersonates the resulting identity, keeping the context and identity
 * in fields. StopImpersonation undoes the context and Dispose releases the identity. Callers
 * start, then stop, then dispose, as a using block with a finally does.
 */
using System;
using System.Security.Principal;

namespace Core.Components.Shares.Private
{
    internal class UserImpersonation : IDisposable
    {
        private const int Logon32LogonNewCredentials = 9;
        private const int Logon32ProviderWinnt50 = 3;

        private WindowsImpersonationContext impersonationContext;
        private WindowsIdentity tempWindowsIdentity;
        private bool isDisposed;
        /// <summary>
        /// Starts user impersonation
        /// </summary>
        /// <param name="userName">User name with domain Name. Format: DomainName\Username</param>
        /// <param name="password">Password</param>
        /// <returns>Returns <see langword="true"/> if impersonation is successful</returns>
        public bool StartImpersonation(string userName, string password)
        {
            var impersonatedUser = false;
            var tmpWindowsUserHandle = IntPtr.Zero;
            var windowsUserHandle = IntPtr.Zero;

            // The domain argument is empty, so the user name alone must name the account, as in
            // DomainName\Username.
            var logON32 = NativeMethods.LogonUserA(
                userName,
                string.Empty,
                password,
                Logon32LogonNewCredentials,
                Logon32ProviderWinnt50,
                ref tmpWindowsUserHandle);

            // Impersonation happens only if logon succeeds and DuplicateToken returns nonzero.
            // Otherwise the method returns false and the fields are left unchanged.
            if (logON32 && NativeMethods.DuplicateToken(tmpWindowsUserHandle, 2, ref windowsUserHandle) != 0)
            {
                tempWindowsIdentity = new WindowsIdentity(windowsUserHandle);
                impersonationContext = tempWindowsIdentity.Impersonate();

                if (impersonationContext != null)
                {
                    impersonatedUser = true;
                }
            }

            // Both handles are closed whatever the outcome, because the WindowsIdentity built from
            // the duplicate holds its own copy of the token.
            if (!windowsUserHandle.Equals(IntPtr.Zero))
            {
                NativeMethods.CloseHandle(windowsUserHandle);
            }

            if (!tmpWindowsUserHandle.Equals(IntPtr.Zero))
            {
                NativeMethods.CloseHandle(tmpWindowsUserHandle);
            }

            return impersonatedUser;
        }

        public void StopImpersonation()
        {
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the identity and does not undo impersonation, so StopImpersonation must
        /// run first. The isDisposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    //Dispose managed resources.
                    if (tempWindowsIdentity != null)
                    {
                        tempWindowsIdentity.Dispose();
                    }
                }

                isDisposed = true;
            }
        }
    }
}
