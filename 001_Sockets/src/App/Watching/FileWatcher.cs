/*
 * Watches a folder tree for file changes. On each Changed event it rereads the folder into a
 * FileSnapshot tagged with the given name and hands that snapshot to every registered handler.
 * Load can also be called directly to get the current state, and Dispose detaches the handler and
 * stops the watcher.
 */
namespace App.Watching {
    using System;
    using System.IO;
    using App.Storage;

    /// <summary>
    /// Reads the folder into a named snapshot on each change and passes it to every subscriber,
    /// until it is disposed.
    /// </summary>
    public class FileWatcher : IDisposable
    {
        private string path;
        private string name;
        private FileSystemWatcher watcher;
        private event Action<FileSnapshot> loaded;

        public void AddLoaded(Action<FileSnapshot> handler) {
            this.loaded += handler;
        }

        public void RemoveLoaded(Action<FileSnapshot> handler) {
            this.loaded -= handler;
        }
        
        public FileWatcher(string name, string path) {
            this.path = path;
            this.name = name;
            this.watcher = new FileSystemWatcher(path);
            this.watcher.Path = path;
            this.watcher.EnableRaisingEvents = true;
            this.watcher.IncludeSubdirectories = true;
            // Only Changed is subscribed, so only that event triggers a reread.
            this.watcher.Changed += new FileSystemEventHandler(this.OnChanged);
        }

        public void Dispose() {
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in the constructor.
            this.watcher.Changed -= new FileSystemEventHandler(this.OnChanged);
            this.watcher.Dispose();
        }
        
        public FileSnapshot Load() {
            return new FileSnapshot(name, FileReader.ReadFolder(path, true), false);
        }
        
        private void OnChanged(object sender, FileSystemEventArgs e) {
            // Copying the event to a local keeps a handler removed on another thread between the
            // check and the call from causing a null invocation.
            var handler = this.loaded;
            if (handler != null) {
                // Every change event causes a full reread, and nothing is read while no handlers
                // are registered.
                handler.Invoke(this.Load());
            }
        }
    }
}
