/*
 * Lists the disk shares on a remote server by calling the Win32 NetShareEnum under supplied
 * credentials on a long-running task. The worker impersonates the user and reads each level-1
 * entry from the native buffer. It keeps the names of entries whose type is ShareTypeDiskTree. In
 * its finally block it stops impersonation and frees the buffer. A failed call ends in
 * CredentialsException, NoContactException or ListSharesException.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Core.Components.Shares.Private
{
    internal class ListNetShares : IListNetShares
    {
        /// <summary>
        /// Level 1 selects the entry layout that ShareInfo1 mirrors, so changing one requires
        /// changing the other.
        /// </summary>
        private const int Level = 1;
        /// <summary>
        /// Asks NetShareEnum to allocate as much as it needs, so one call returns the entries and
        /// the resume handle is not passed again.
        /// </summary>
        private const uint MaxPreferredLength = 0xFFFFFFFF;
        private const int RetValSuccess = 0;
        private const int ShareTypeDiskTree = 0x0;

        public Task<IEnumerable<string>> ListAllNetworkSharesAsync(string address, string userName, string password)
        {
            // Runs the blocking native call off the caller's thread, and its exceptions surface
            // when the task is awaited.
            return LongRunningTask.Run(() => ListAllNetworkShares(address, userName, password));
        }

        private static IEnumerable<string> ListAllNetworkShares(string serverAddress, string userName, string password)
        {
            Parameter.RequiresNotNull(serverAddress, nameof(serverAddress));

            var shareInfos = new List<ShareInfo1>();

            var shareInfoEntriesRead = 0;
            var shareInfoTotalEntries = 0;
            var shareInfoResumeHandle = 0;

            // Stride between consecutive entries in the native buffer, used to walk the array.
            var shareInfoSize = Marshal.SizeOf(typeof(ShareInfo1));
            var shareInfoBufferPtr = IntPtr.Zero;
            var shareInfoServerName = new StringBuilder(serverAddress);
            var status = 0;
            Exception ex = null;
            using (var impersonateUser = new UserImpersonation())
            {
                try
                {
                    impersonateUser.StartImpersonation(userName, password);
                    status = NativeMethods.NetShareEnum(
                        shareInfoServerName,
                        Level,
                        ref shareInfoBufferPtr,
                        MaxPreferredLength,
                        ref shareInfoEntriesRead,
                        ref shareInfoTotalEntries,
                        ref shareInfoResumeHandle);

                    if (status == RetValSuccess)
                    {
                        var indexer = shareInfoBufferPtr;

                        for (var i = 0; i < shareInfoEntriesRead; i++)
                        {
                            var shareInfo = (ShareInfo1)Marshal.PtrToStructure(new IntPtr(indexer.ToInt64()), typeof(ShareInfo1));
                            shareInfos.Add(shareInfo);

                            // Advances the pointer by one struct. The guard keeps the long
                            // addition from overflowing, and its Win32Exception is caught below
                            // and wrapped in ListSharesException.
                            var currentSharePtr = indexer.ToInt64();

                            if (currentSharePtr < long.MaxValue - shareInfoSize)
                            {
                                indexer = new IntPtr(currentSharePtr + shareInfoSize);
                            }
                            else
                            {
                                throw new System.ComponentModel.Win32Exception("Buffer size is too large.");
                            }
                        }

                        // The buffer is still freed by the finally block after this return,
                        // because the entries have already been copied into managed structs.
                        return shareInfos.Where(shareInfo => shareInfo.ShareType == ShareTypeDiskTree)
                                         .Select(shareInfo => shareInfo.ShareName)
                                         .ToList();
                    }
                    // A non-success status falls through to the status mapping below with ex still
                    // null.
                    Log.Error("Could not list shares from {0}. Error returned from NetShareEnum ERROR= {1}", serverAddress, status);
                }
                catch (DllNotFoundException e)
                {
                    Log.Error("Could not list shares from {0}, {1}", serverAddress, e);
                    ex = e;
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    Log.Error("Could not list shares from {0}, {1}", serverAddress, e);
                    ex = e;
                }
                finally
                {
                    impersonateUser.StopImpersonation();
                    FreeBuffer(shareInfoBufferPtr);
                }
            }

            // Only a non-success status with no caught exception reaches the switch. For example,
            // status 0x5 becomes CredentialsException, while an unlisted status or any caught
            // exception ends in the generic ListSharesException.
            if (ex == null)
            {
                switch (status)
                {
                    case 0x5: throw new CredentialsException("Invalid credentials, couldn't access storage device.");
                    case 0x35:
                    case 0x6ba: throw new NoContactException("Could not contact network storage device.");
                }
            }

            throw new ListSharesException("Failed to list network shares", ex);
        }

        /// <summary>
        /// Releases the buffer that NetShareEnum allocated and skips a zero pointer. Errors are
        /// only logged, so these failures inside the finally block do not replace the original
        /// outcome.
        /// </summary>
        private static void FreeBuffer(IntPtr bufPtr)
        {
            try
            {
                if (bufPtr != IntPtr.Zero)
                {
                    var status = NativeMethods.NetApiBufferFree(bufPtr);
                    if (status != RetValSuccess)
                    {
                        Log.Error("Error returned from NetApiBufferFree ERROR=" + status);
                    }
                }
            }
            catch (DllNotFoundException e)
            {
                Log.Error("Failed to free buffer: {0}", e);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Log.Error("Failed to free buffer: {0}", e);
            }
        }

        /// <summary>
        /// Field order and Unicode marshalling must match the native entry for PtrToStructure to
        /// read the names and type correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShareInfo1
        {
            public readonly string ShareName;
            public readonly uint ShareType;
            public readonly string ShareRemark;
        }
    }
}
