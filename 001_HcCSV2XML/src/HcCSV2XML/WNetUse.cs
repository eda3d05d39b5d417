/*
 * Wraps two mpr.dll calls: one returns the network path mapped to a local drive, and one connects
 * a UNC path with the current user's credentials. A plain Directory.Exists check sits beside them.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace HcCSV2XML
{
    /// <summary>
    /// ネットワークドライブの接続（mpr.dll）とディレクトリの存在確認
    /// </summary>
    class WNetUse
    {
        /// <summary>
        /// Sequential Unicode layout matches NETRESOURCEW. Being a class, it is marshaled as the
        /// pointer that WNetAddConnection2 expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 1;          // RESOURCETYPE_DISK
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName = null;
            public string lpRemoteName = null;
            public string lpComment = null;
            public string lpProvider = null;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string userName, int flags);

        // ローカルドライブ（C: など）に割り当てられたネットワークパスを返す。なければ""
        public string GetNetPathFromLocalDevice(string drive)
        {
            StringBuilder sb = new StringBuilder(512);
            int length = sb.Capacity;
            // length is the buffer size in characters. Any nonzero result, such as for a drive
            // that is not mapped, gives "".
            if (WNetGetConnection(drive, sb, ref length) != 0)
            {
                return "";
            }
            return sb.ToString();
        }

        // デフォルトユーザ・パスワードで接続し、Win32のエラーコードを返す
        public int Connect(string uncPath)
        {
            NETRESOURCE nr = new NETRESOURCE();
            nr.lpRemoteName = uncPath;
            // With no local name the resource is connected without a drive letter. Flags 0 do not
            // keep it in the user profile. 0 means success.
            return WNetAddConnection2(nr, null, null, 0);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }
}
