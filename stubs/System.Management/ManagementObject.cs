// Stand-in for WMI behind System.Management.ManagementObject. It knows one object, the first
// processor, whose AddressWidth follows the running operating system.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        protected readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                return properties[propertyName];
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string _path;

        public ManagementObject(string path)
        {
            _path = path;
        }

        public void Get()
        {
            if ("Win32_Processor.DeviceID=\"CPU0\"" != _path)
                throw new ArgumentException(string.Format("Not found: {0}", _path));
            properties["AddressWidth"] = (ushort)(Environment.Is64BitOperatingSystem ? 64 : 32);
        }
    }
}
