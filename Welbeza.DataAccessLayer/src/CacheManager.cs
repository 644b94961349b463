using System;
using System.Data;
using System.IO;
using System.Runtime.Caching;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// The tables cached for the tenants, in MemoryCache.Default under TENANT_TABLE. Each item
    /// depends on a marker file: when the file is written or removed after the item was added,
    /// the item is dropped.
    /// </summary>
    public static class CacheManager
    {
        public static void AddCacheItem(string Key, DataTable Data, string FileDependencyPath)
        {
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.ChangeMonitors.Add(new MarkerFileChangeMonitor(FileDependencyPath));
            MemoryCache.Default.Set(Key, Data, policy);
        }

        public static void RemoveCacheItem(string Key)
        {
            MemoryCache.Default.Remove(Key);
        }

        /// <summary>
        /// Watches one marker file and reports a change only when its last write time differs
        /// from the one it had when the item was added, so that the write made just before
        /// adding the item does not drop it.
        /// </summary>
        private sealed class MarkerFileChangeMonitor : ChangeMonitor
        {
            private readonly string m_FilePath;
            private readonly DateTime m_LastWriteTime;
            private readonly FileSystemWatcher m_Watcher;
            private readonly string m_UniqueId;

            public MarkerFileChangeMonitor(string FilePath)
            {
                m_FilePath = Path.GetFullPath(FilePath);
                m_LastWriteTime = File.GetLastWriteTimeUtc(m_FilePath);
                m_UniqueId = m_FilePath + m_LastWriteTime.Ticks;
                m_Watcher = new FileSystemWatcher(Path.GetDirectoryName(m_FilePath), Path.GetFileName(m_FilePath));
                m_Watcher.Changed += OnFileEvent;
                m_Watcher.Deleted += OnFileEvent;
                m_Watcher.Renamed += OnFileEvent;
                m_Watcher.EnableRaisingEvents = true;
                InitializationComplete();
            }

            public override string UniqueId
            {
                get { return m_UniqueId; }
            }

            private void OnFileEvent(object Sender, FileSystemEventArgs EventArgs)
            {
                if (!File.Exists(m_FilePath) || File.GetLastWriteTimeUtc(m_FilePath) != m_LastWriteTime)
                {
                    OnChanged(null);
                }
            }

            protected override void Dispose(bool Disposing)
            {
                if (Disposing)
                {
                    m_Watcher.Dispose();
                }
            }
        }
    }
}
