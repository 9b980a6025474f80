// Stand-in for the Windows WMI classes that Program calls, since Mono's System.Management throws
// NotImplementedException. The registered instances of a WMI class are the lines of
// <className>.txt in the working directory, one instance's Name per line.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string className, string condition)
        {
            ClassName = className;
            Condition = condition;
        }

        public string ClassName { get; }

        public string Condition { get; }
    }

    public class ManagementObjectSearcher : ComponentModel.Component
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var file = query.ClassName + ".txt";
            var instances = new ManagementObjectCollection();
            if (File.Exists(file))
            {
                // The condition has the form Name = 'X', so the quoted value is the Name to match.
                var name = query.Condition.Split('\'')[1];
                instances.AddRange(File.ReadAllLines(file).Where(line => line == name));
            }

            return instances;
        }
    }

    public class ManagementObjectCollection : List<string>, IDisposable
    {
        public void Dispose()
        {
        }
    }
}
