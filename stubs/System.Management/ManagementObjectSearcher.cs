// Stand-in for WMI's System.Management, used off Windows, where Mono's own throws NotImplementedException.
// It holds only what AFMFinder calls: a search answers one object whose UUID is this machine's own
// identity, read from /etc/machine-id.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string scope, string queryString)
        {
        }

        public List<ManagementObject> Get()
        {
            return new List<ManagementObject> { new ManagementObject(File.ReadAllText("/etc/machine-id").Trim()) };
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly string uuid;

        internal ManagementObject(string uuid)
        {
            this.uuid = uuid;
        }

        public object this[string propertyName] => propertyName == "UUID" ? uuid : null;
    }
}
