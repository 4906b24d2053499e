// Stand-in for the WinNT directory (System.DirectoryServices) on machines without it: only the members the back end calls.
// "WinNT://<machine>,Computer" lists the machine's local accounts from /etc/passwd; each account's objectSID is
// S-1-5-21-<three sub-authorities from /etc/machine-id>-<uid>, so the machine SID is the same on every call.
using System.Collections;
using System.IO;
using System.Linq;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private readonly uint userId;

        /// <summary>
        /// The path is ignored here. The real DirectoryEntry binds to the object the path names.
        /// </summary>
        public DirectoryEntry(string path)
        {
        }

        private DirectoryEntry(uint userId)
        {
            this.userId = userId;
        }

        public DirectoryEntries Children
        {
            get
            {
                var accounts = File.ReadAllLines("/etc/passwd").Select(x => x.Split(':')).Where(x => x.Length > 2 && uint.TryParse(x[2], out _));
                return new DirectoryEntries(accounts.Select(x => new DirectoryEntry(uint.Parse(x[2]))).ToArray());
            }
        }

        public void Dispose()
        {
        }

        public object InvokeGet(string propertyName)
        {
            if (!string.Equals(propertyName, "objectSID", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(propertyName);

            var machineId = File.ReadAllText("/etc/machine-id").Trim();
            var subAuthorities = new uint[] { 21, 0, 0, 0, userId };
            for (int i = 0; i < 3; i++)
                subAuthorities[i + 1] = Convert.ToUInt32(machineId.Substring(i * 8, 8), 16);

            var sid = new byte[8 + 4 * subAuthorities.Length];
            sid[0] = 1;
            sid[1] = (byte)subAuthorities.Length;
            sid[7] = 5;
            for (int i = 0; i < subAuthorities.Length; i++)
                BitConverter.GetBytes(subAuthorities[i]).CopyTo(sid, 8 + 4 * i);
            return sid;
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry[] entries;

        internal DirectoryEntries(DirectoryEntry[] entries)
        {
            this.entries = entries;
        }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }
}
