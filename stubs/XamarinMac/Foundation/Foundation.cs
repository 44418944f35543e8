// Stand-in for Xamarin.Mac's Foundation: NSObject, NSString, NSUrl, NSData, NSNotification,
// NSNotificationCenter and NSTimer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Foundation
{
    public class NSObject
    {
        /// <summary>
        /// The main thread is modelled as one lock: work sent to it runs at once, one piece at a time.
        /// </summary>
        static readonly object mainThread = new object();

        public void InvokeOnMainThread(Action action)
        {
            // The action runs on the calling thread; Xamarin.Mac runs it on the main thread and
            // waits for it.
            lock (mainThread)
            {
                action();
            }
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value)
        {
            this.value = value ?? string.Empty;
        }

        public override string ToString() => value;
        public override bool Equals(object obj) => obj is NSString other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string url)
        {
            AbsoluteString = url;
        }

        public string AbsoluteString { get; }
        public override string ToString() => AbsoluteString;
    }

    public class NSData : NSObject
    {
        readonly byte[] bytes;

        NSData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static NSData FromStream(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                stream.Dispose();
                return new NSData(memory.ToArray());
            }
        }

        public byte[] ToArray() => (byte[])bytes.Clone();
    }

    public class NSNotification : NSObject
    {
        public NSNotification(NSString name, NSObject obj)
        {
            Name = name;
            Object = obj;
        }

        public NSString Name { get; }
        public NSObject Object { get; }
    }

    /// <summary>
    /// Calls each observer whose name matches, and whose object matches when it gave one.
    /// </summary>
    public class NSNotificationCenter : NSObject
    {
        class Observer : NSObject
        {
            public NSString Name;
            public NSObject From;
            public Action<NSNotification> Handler;
        }

        readonly List<Observer> observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public NSObject AddObserver(NSString name, Action<NSNotification> handler, NSObject fromObject = null)
        {
            var observer = new Observer { Name = name, From = fromObject, Handler = handler };
            lock (observers)
                observers.Add(observer);
            return observer;
        }

        public void RemoveObserver(NSObject observer)
        {
            lock (observers)
                observers.Remove(observer as Observer);
        }

        public void PostNotificationName(NSString name, NSObject obj)
        {
            Observer[] matching;
            lock (observers)
                matching = observers.FindAll(o => o.Name.Equals(name) && (o.From == null || o.From == obj)).ToArray();
            var notification = new NSNotification(name, obj);
            foreach (var observer in matching)
                observer.Handler(notification);
        }
    }

    /// <summary>
    /// A one-shot timer: after its interval it runs its block on the main thread.
    /// </summary>
    public class NSTimer : NSObject
    {
        static readonly HashSet<NSTimer> live = new HashSet<NSTimer>();
        Timer timer;

        public static NSTimer CreateScheduledTimer(TimeSpan interval, Action<NSTimer> block)
        {
            var result = new NSTimer();
            lock (live)
                live.Add(result);
            result.timer = new Timer(_ =>
            {
                lock (live)
                    live.Remove(result);
                result.timer.Dispose();
                result.InvokeOnMainThread(() => block(result));
            }, null, Timeout.Infinite, Timeout.Infinite);
            result.timer.Change(interval, Timeout.InfiniteTimeSpan);
            return result;
        }
    }
}
