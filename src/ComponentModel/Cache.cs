/*
 * Maps a Guid to a list of connection entries; each entry holds the connection, its info, a
 * leave-open flag, a lock object, a reference count and deletion marks.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.BatchProcessor.ComponentModel
{
    class ConnectionCache : Dictionary<Guid, List<ConnectionCacheItem>>
    {
    }

    class ConnectionCacheItem
    {
        public override string ToString()
        {
            return base.ToString();
        }
        public bool LeaveOpen;
        public ConnectionInfo Info;
        public IConnection Connection;

        internal object itemLock;
        internal int refCount = 0;

        public bool IsDeleted = false;
        public DateTime DeleteTime;
    }
}
