using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Forms;
using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Remote annotation information
    /// </summary>
    internal class CompleteAnnotation
    {
        /// <summary>
        /// annotation data
        /// </summary>
        private Queue<AnnotationSegment> AnnotationBody = new Queue<AnnotationSegment>();

        /// <summary>
        /// Gets the annotation Guid
        /// </summary>
        public Guid? AnnotationGuid
        {
            // Null until a header with a non-empty Guid has been accepted; footers and segments
            // are rejected while this is null, so the header must arrive first.
            get
            {
                if (Header == null)
                {
                    return null;
                }

                return Header.AnnotationGuid;
            }
        }

        /// <summary>
        /// Gets or sets annotation header if the annotation is not closed  
        /// </summary>
        private AnnotationHeader Header { get; set; }

        /// <summary>
        /// Set's the annotation header if the current state allows 
        /// </summary>
        /// <param name="value">incoming header data</param>
        /// <returns>true if the header has been accepted</returns>
        public bool SetHeader(AnnotationHeader value)
        {
            if (value == null)
            {
                return false;
            }

            // A header is accepted only once per instance, so a second header with any Guid
            // returns false and never replaces the first.
            if (Header != null)
            {
                //already set, if the annotation is fragmented, the downstream
                //code is responsible for creating a new complete annotation 
                return false;
            }

            // An empty Guid is refused so that AnnotationGuid having a value always means a real
            // annotation id, which the footer and segment checks depend on.
            if (Guid.Empty == value.AnnotationGuid)
            {
                return false;
            }

            Header = value;

            return true;
        }

        /// <summary>
        /// Gets or sets annotation footer if the annotation is not closed  
        /// </summary>
        private AnnotationFooter Footer { get; set; }

        /// <summary>
        /// Sets the annotation footer
        /// If the message (value) has been accepted, the flow should be complete
        /// </summary>
        /// <param name="value">incoming footer data</param>
        /// <returns>true if the footer has been accepted</returns>
        public bool SetFooter(AnnotationFooter value)
        {
            if (value == null)
            {
                return false;
            }

            if (!AnnotationGuid.HasValue)
            {
                return false;
            }

            // Compares the nullable Guid with the footer's Guid; a footer for any other annotation
            // is dropped.
            if (!value.AnnotationGuid.Equals(AnnotationGuid))
            {
                return false;
            }

            // A later matching footer overwrites an earlier one; only non-null matters for
            // IsValid.
            Footer = value;
            return true;
        }

        /// <summary>
        /// Adds a new segment if the associated guids are equal 
        /// </summary>
        /// <param name="segment">new segment</param>
        /// <returns>true if the segment has been accpeted</returns>
        public bool AddSegment(AnnotationSegment segment)
        {
            if (segment == null)
            {
                return false;
            }

            if (!AnnotationGuid.HasValue)
            {
                return false;
            }

            if (!segment.AnnotationGuid.Equals(AnnotationGuid))
            {
                return false;
            }

            // Segments keep arrival order, which becomes the stroke's point order; duplicates are
            // kept as they come.
            AnnotationBody.Enqueue(segment);
            return true;
        }

        /// <summary>
        /// Validates the current state
        /// </summary>
        /// <returns>true if the state is valid</returns>
        public bool IsValid()
        {
            if (Header == null)
            {
                return false;
            }

            if (Footer == null)
            {
                return false;
            }

            // An annotation with a header and a footer but no segments is still invalid, so
            // nothing is drawn for it.
            if (AnnotationBody.Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inject's the annotaton on a its associated window (when it is in close state)
        /// </summary>
        /// <param name="regions">
        /// host regions where it is allowed to inject
        /// </param>
        /// <param name="shareBounds">shared rectangle</param>
        /// <returns>true if the annotation has been injected</returns>
        public bool InjectAnnotation(HostRegions regions, Rectangle shareBounds)
        {
            if (regions == null)
            {
                Logger.Instance.Log(
                  "host regions not initialized, failed to inject ink",
                  MessageSeverity.Error);

                return false;
            }

            if (!this.IsValid())
            {
                Logger.Instance.Log(
                  "Failed to inject the annotation because the annotation is invalid",
                  MessageSeverity.Error);

                return false;
            }

            // Returns quietly without logging when the ink SDK is not loaded.
            if (!SBSDKFacade.Instance.IsSBSDKLoaded())
            {
                return false;
            }

            Queue<System.Windows.Point> logicalPositions = new Queue<System.Windows.Point>();
            foreach (AnnotationSegment segment in AnnotationBody)
            {
                logicalPositions.Enqueue(new System.Windows.Point(segment.X, segment.Y));
            }

            if (logicalPositions.Count <= 0)
            {
                Logger.Instance.Log(
                  "Failed to inject the annotation because no points where found",
                  MessageSeverity.Error);

                return false;
            }

            bool knownRegion = false;
            //First point must be inside the region
            //The Server checks this (+/-) so this code basically is
            //a duplicate check, if the server does its job
            System.Drawing.Point targetPoint;
            {
                System.Windows.Point start = logicalPositions.Peek();
                // Casting to int truncates toward zero, so a start at (10.9, -0.5) is tested as
                // (10, 0).
                targetPoint = new System.Drawing.Point((int)start.X, (int)start.Y);
            }
            // Only the first point is checked against the share, the screens and the regions;
            // later points are passed on unchecked.
            if (!shareBounds.Contains(targetPoint))
            {
                Logger.Instance.Log(
                  "Received an annotation with a starting point outside the shared region",
                  MessageSeverity.Error);

                return false;
            }

            {
                {
                    bool isInDesktopBounds = false;
                    // The start point must lie on some attached screen; with points in the share
                    // but off every monitor the stroke is rejected.
                    foreach (System.Windows.Forms.Screen screenCurEle in System.Windows.Forms.Screen.AllScreens)
                    {
                        isInDesktopBounds = screenCurEle.Bounds.Contains(targetPoint);
                        if (isInDesktopBounds)
                        {
                            break;
                        }
                    }

                    if (!isInDesktopBounds)
                    {
                        Logger.Instance.Log(
                        "Received an annotation with a starting point outside the desktop region",
                        MessageSeverity.Error);

                        return false;
                    }
                }

                // Regions are searched in list order and the first rectangle holding the point
                // decides: ink-aware accepts, otherwise the whole annotation is rejected even if a
                // later region would accept it.
                foreach (HostRegion regionCurEle in regions.RegionList)
                {
                    foreach (Rectangle rectangleCurEle in regionCurEle.RectangleList)
                    {
                        if (rectangleCurEle.Contains(targetPoint.X, targetPoint.Y))
                        {
                            knownRegion = true;

                            if (regionCurEle.IsInkAware)
                            {
                                // This break only leaves the rectangle loop; knownRegion then ends
                                // the region loop.
                                break;
                            }

                            Logger.Instance.Log(
                                "Received an annotation with a starting point in an non aware region",
                                MessageSeverity.Warning);

                            return false;
                        }
                    }

                    if (knownRegion)
                    {
                        break;
                    }
                }

                // A start point in the share and on a screen but in no host rectangle is also
                // rejected.
                if (!knownRegion)
                {
                    Logger.Instance.Log(
                      "Received an annotation with an invalid starting point",
                      MessageSeverity.Warning);

                    return false;
                }
            }

            bool isPenAnnotation;
            bool isHighlighterAnnotation;
            int strokeWidth;

            isPenAnnotation = this.Header.AnnotType == AnnotationType.Pen;
            isHighlighterAnnotation = this.Header.AnnotType == AnnotationType.Highlighter;

            strokeWidth = this.Header.StrokeWidth;
            // Zero or negative widths from the header are raised to 1, e.g. StrokeWidth 0 draws a
            // 1-wide stroke.
            if (strokeWidth < 1)
            {
                strokeWidth = 1; // ensure proper min stroke width
            }

            if (isPenAnnotation || isHighlighterAnnotation)
            {
                //We only need to filter the points if the annotation is pen or highlighter. Otherwise we discard
                //the points in case of an eraser action.
                MovingExpAverageFilter filter = new MovingExpAverageFilter();
                // Filtering builds a new queue, so logicalPositions keeps the raw points.
                Queue<System.Windows.Point> logicalPositionsFiltered = filter.FilterPoints(logicalPositions);

                return SBSDKFacade.Instance.InjectInk(
                      this.Header.Color,
                      strokeWidth,
                      isHighlighterAnnotation,
                      logicalPositionsFiltered);
            }
            else if (this.Header.AnnotType == AnnotationType.Eraser)
            {
                //Since the logicalPositions variable is only used in case of a pen or highlighter we can use that variable
                //as it won't get modified in those cases as we filter another copy of the points.
                return SBSDKFacade.Instance.InjectEraser(
                  strokeWidth,
                  logicalPositions);
            }

            // Any annotation type other than pen, highlighter or eraser is not drawn.
            return false;
        }
    }
}
