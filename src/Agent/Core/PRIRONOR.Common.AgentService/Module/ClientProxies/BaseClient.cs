/*
 * Compares lazily loaded components by their metadata, treating two entries as equal when either
 * their ModuleID strings or their ModuleType strings match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRONOR.Common.AgentInterface;
using PRIRONOR.Framework.LogManager;
using System.ServiceModel.Channels;
using PRIRONOR.Common.AgentParams;
using ICSharpCode.SharpZipLib.Zip;

namespace PRIRONOR.Common.AgentService
{
    class ModuleComparer<T> : IEqualityComparer<Lazy<T, Dictionary<string, object>>> where T:IBaseComponent
    {
        public bool Equals(Lazy<T, Dictionary<string, object>> x, Lazy<T, Dictionary<string, object>> y)
        {
            if (Object.ReferenceEquals(x, y)) { return true; }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null)) { return false; }

            // The Dictionary indexer throws KeyNotFoundException if a key is absent, and a null
            // value makes any two distinct entries unequal.
            if (x.Metadata["ModuleID"] == null || y.Metadata["ModuleID"] == null) { return false; }

            if (x.Metadata["ModuleType"] == null || y.Metadata["ModuleType"] == null) { return false; }

            // Example: IDs "A" and "B" that share ModuleType "X" compare equal.
            return x.Metadata["ModuleID"].ToString() == y.Metadata["ModuleID"].ToString() || x.Metadata["ModuleType"].ToString() == y.Metadata["ModuleType"].ToString();
        }

        public int GetHashCode(Lazy<T, Dictionary<string, object>> obj)
        {
            if (Object.ReferenceEquals(obj, null)) { return 0; }

            // A constant hash sends every lookup through Equals, making hashed collections scan
            // linearly.
            return 0; //ModuleID或ModuleType相同即相等，哈希不能只取ModuleID
        }
    }
}
