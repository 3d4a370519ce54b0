/*
 * Turns the host regions into fill geometries and finds which region covers a point, returning
 * that region's geometry only when it is ink-aware. SetRegions stores new regions and drops the
 * cached list. The next FindGeometryWithPoint rebuilds the list lazily under the same lock, so a
 * lookup never sees a half-built list. Each region's rectangles are unioned, then every geometry
 * already in the list is cut out of it, so where regions overlap the earlier region in RegionList
 * owns the area. For example, A = (0,0,100,100) then B = (50,0,100,100) leaves B covering only x
 * 100–150, so (75,50) resolves to A.
 */
using System.Collections.Generic;
using System.Linq;
using LorlaVan.Shared.ClientMessaging;
using System.Windows;
using System.Windows.Media;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    //Has a list of geometry built from the host regions. Used to find the ink-aware region under a point.
    internal class ClipManager
    {
        private object modificationLock = new object();

        private List<GeometryWithHostRegion> geometryList;
        private HostRegions hostRegions;

        public void SetRegions(HostRegions hostRegions)
        {
            lock (modificationLock)
            {
                this.hostRegions = hostRegions;
                // Dropping the list forces a rebuild on the next lookup, so geometries never
                // outlive the regions they came from.
                geometryList = null;
            }
        }

        public Geometry FindGeometryWithPoint(Point pt)
        {
            lock (modificationLock)
            {
                if (geometryList == null)
                {
                    RebuildGeometryList();
                }

                foreach (var r in geometryList)
                {
                    if (r.geometry.FillContains(pt))
                    {
                        // The geometries are made disjoint when built, so the first hit decides. A
                        // hit on a region that is not ink-aware returns null rather than searching
                        // on.
                        return r.hostRegion.IsInkAware ? r.geometry : null;
                    }
                }
            }

            return null;
        }


        class GeometryWithHostRegion
        {
            public Geometry geometry;
            public HostRegion hostRegion;

            public GeometryWithHostRegion(Geometry geometry, HostRegion hostRegion)
            {
                this.geometry = geometry;
                this.hostRegion = hostRegion;
            }
        }

        private void RebuildGeometryList()
        {
            // The list is replaced with an empty one even when there are no regions, so lookups
            // return null without rebuilding again until SetRegions is called.
            geometryList = new List<GeometryWithHostRegion>();

            if (hostRegions == null ||
                hostRegions.RegionList == null)
            {
                return;
            }

            Logger.Instance.Log("Rebuilding geometry list with " + hostRegions.RegionList.Count + " regions",
                                MessageSeverity.Debug);
            foreach (var region in hostRegions.RegionList)
            {
                AddRegion(region);
            }
        }


        private void AddRegion(HostRegion hostRegion)
        {
            // A region with no rectangles gets no entry and can never be hit.
            if (hostRegion.RectangleList == null ||
                hostRegion.RectangleList.Count == 0)
            {
                return;
            }

            PathGeometry myPath = new PathGeometry();
            foreach (var rect in hostRegion.RectangleList)
            {
                var rg = new RectangleGeometry(new Rect(rect.X, rect.Y, rect.Width, rect.Height));
                myPath = Geometry.Combine(myPath, rg, GeometryCombineMode.Union, null);
            }

            // Each earlier region is subtracted so that it keeps the overlapping area.
            foreach (var r in geometryList)
            {
                myPath = Geometry.Combine(myPath, r.geometry, GeometryCombineMode.Exclude, null);
            }

            geometryList.Add(new GeometryWithHostRegion(myPath, hostRegion));
        }
    }
}
