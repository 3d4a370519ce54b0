// Stand-in for the pen and board software's SDK (LorlaVan.Client.InteropSBSDK). It plays the
// board: ink and erasures injected through it are kept (Injected) instead of being drawn, and it
// holds the SBSDKEvents whose windows are attached. It raises no pen events.
using System.Collections.Generic;
using System.Windows;

namespace LorlaVan.Client.InteropSBSDK
{
    public class SBSDKFacade
    {
        /// <summary>One injected stroke or erasure, in the order injected.</summary>
        public class InjectedStroke
        {
            public bool IsEraser;
            public bool IsHighlighter;
            public uint Color;
            public int Width;
            public Point[] Points;
        }

        private static readonly SBSDKFacade instance = new SBSDKFacade();
        private readonly object sync = new object();
        private readonly List<InjectedStroke> injected = new List<InjectedStroke>();
        private readonly List<SBSDKEvents> attached = new List<SBSDKEvents>();

        public static SBSDKFacade Instance
        {
            get { return instance; }
        }

        public bool IsSBSDKLoaded()
        {
            return true;
        }

        public bool InjectInk(uint color, int width, bool isHighlighter, Queue<Point> points)
        {
            return Inject(new InjectedStroke { Color = color, Width = width, IsHighlighter = isHighlighter }, points);
        }

        public bool InjectEraser(int width, Queue<Point> points)
        {
            return Inject(new InjectedStroke { IsEraser = true, Width = width }, points);
        }

        /// <summary>A copy of everything injected so far.</summary>
        public InjectedStroke[] Injected
        {
            get
            {
                lock (sync)
                {
                    return injected.ToArray();
                }
            }
        }

        private bool Inject(InjectedStroke stroke, Queue<Point> points)
        {
            if (points == null || points.Count == 0)
            {
                return false;
            }
            stroke.Points = points.ToArray();
            lock (sync)
            {
                injected.Add(stroke);
            }
            return true;
        }

        internal void Attach(SBSDKEvents events)
        {
            lock (sync)
            {
                if (!attached.Contains(events))
                {
                    attached.Add(events);
                }
            }
        }

        internal bool Detach(SBSDKEvents events)
        {
            lock (sync)
            {
                return attached.Remove(events);
            }
        }
    }
}
