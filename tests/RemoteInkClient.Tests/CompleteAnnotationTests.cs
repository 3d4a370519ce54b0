/*
 * Tests CompleteAnnotation, which assembles one annotation from a header, segments and a footer
 * that share a guid, and then injects it as a stroke. InjectAnnotation refuses null regions, an
 * invalid annotation, a start outside the share or on no screen, and a start whose first
 * containing region is not ink-aware. Otherwise it adds a stroke to the shared
 * SBSDKFacade.Instance. The tests compare that facade's Injected length before and after each
 * step. The last test checks how MovingExpAverageFilter turns a point queue into a smoothed
 * stroke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Client.RemoteInkClient;
using LorlaVan.Shared.ClientMessaging;
using Xunit;

namespace RemoteInkClient.Tests
{
    public class CompleteAnnotationTests
    {
        private static readonly Guid Id = Guid.NewGuid();

        /// <summary>
        /// A single ink-aware region holding only the given rectangle.
        /// </summary>
        private static HostRegions Regions(Rectangle rectangle)
        {
            return new HostRegions
            {
                RegionList = new List<HostRegion> { new HostRegion { IsInkAware = true, RectangleList = new List<Rectangle> { rectangle } } }
            };
        }

        /// <summary>
        /// SetHeader refuses null and Guid.Empty and leaves AnnotationGuid null. Once one header is
        /// taken, a second header with another guid is refused and the first guid stays.
        /// </summary>
        [Fact]
        public void HeaderIsTakenOnceAndOnlyWithAGuid()
        {
            var annotation = new CompleteAnnotation();

            Assert.False(annotation.SetHeader(null));
            Assert.False(annotation.SetHeader(new AnnotationHeader { AnnotationGuid = Guid.Empty }));
            Assert.Null(annotation.AnnotationGuid);
            Assert.True(annotation.SetHeader(new AnnotationHeader { AnnotationGuid = Id }));
            Assert.False(annotation.SetHeader(new AnnotationHeader { AnnotationGuid = Guid.NewGuid() }));
            Assert.Equal(Id, annotation.AnnotationGuid);
        }

        /// <summary>
        /// Segments and the footer are refused before any header, and also when their guid differs
        /// from the header's. A footer may arrive before any segment, but the annotation is valid
        /// only once at least one segment is added as well.
        /// </summary>
        [Fact]
        public void SegmentsAndFooterNeedTheHeadersGuidAndCompleteOnlyWithASegment()
        {
            var annotation = new CompleteAnnotation();
            Assert.False(annotation.AddSegment(new AnnotationSegment { AnnotationGuid = Id }));
            Assert.False(annotation.SetFooter(new AnnotationFooter { AnnotationGuid = Id }));

            annotation.SetHeader(new AnnotationHeader { AnnotationGuid = Id });
            Assert.False(annotation.AddSegment(new AnnotationSegment { AnnotationGuid = Guid.NewGuid() }));
            Assert.False(annotation.SetFooter(new AnnotationFooter { AnnotationGuid = Guid.NewGuid() }));
            Assert.True(annotation.SetFooter(new AnnotationFooter { AnnotationGuid = Id }));
            Assert.False(annotation.IsValid());

            Assert.True(annotation.AddSegment(new AnnotationSegment { AnnotationGuid = Id }));
            Assert.True(annotation.IsValid());
        }

        [Fact]
        public void InjectRefusesMissingRegionsIncompleteAnnotationsAndStartsOutsideTheShare()
        {
            var share = new Rectangle(100, 100, 400, 300);
            var incomplete = new CompleteAnnotation();
            incomplete.SetHeader(new AnnotationHeader { AnnotationGuid = Id });
            incomplete.AddSegment(new AnnotationSegment { AnnotationGuid = Id, X = 200, Y = 200 });

            // The share spans x 100 to 499, so 99.5 lies just left of it.
            var outside = new CompleteAnnotation();
            outside.SetHeader(new AnnotationHeader { AnnotationGuid = Id, AnnotType = AnnotationType.Pen });
            outside.AddSegment(new AnnotationSegment { AnnotationGuid = Id, X = 99.5, Y = 200 });
            outside.AddSegment(new AnnotationSegment { AnnotationGuid = Id, X = 200, Y = 200 });
            outside.SetFooter(new AnnotationFooter { AnnotationGuid = Id });
            // The facade is shared across tests, so injection is measured as growth of its
            // Injected array from this count.
            int injected = SBSDKFacade.Instance.Injected.Length;

            // Null regions alone give false, even for a complete annotation.
            Assert.False(outside.InjectAnnotation(null, share));
            // incomplete has no footer, so it is refused although its only point lies inside the
            // share.
            Assert.False(incomplete.InjectAnnotation(Regions(share), share));
            // Only the first point counts: it lies left of the share although the rest is inside.
            Assert.False(outside.InjectAnnotation(Regions(share), share));
            // None of the three refusals added a stroke.
            Assert.Equal(injected, SBSDKFacade.Instance.Injected.Length);
        }

        /// <summary>
        /// Builds a complete annotation with colour 0xFF0000, the given type and width, and one
        /// segment for each x,y pair in xy. xy must have an even length, or xy[i + 1] runs past the
        /// end.
        /// </summary>
        private static CompleteAnnotation Stroke(AnnotationType type, int width, params double[] xy)
        {
            var annotation = new CompleteAnnotation();
            annotation.SetHeader(new AnnotationHeader { AnnotationGuid = Id, AnnotType = type, Color = 0xFF0000, StrokeWidth = width });
            for (int i = 0; i < xy.Length; i += 2)
            {
                annotation.AddSegment(new AnnotationSegment { AnnotationGuid = Id, X = xy[i], Y = xy[i + 1] });
            }
            annotation.SetFooter(new AnnotationFooter { AnnotationGuid = Id });
            return annotation;
        }

        /// <summary>
        /// Reads the screens, so it needs a display (xvfb-run under Linux, 640x480 from 0,0).
        /// </summary>
        [Fact]
        public void InjectNeedsAStartOnAScreenInAnInkAwareRegionAndDrawsPenOrErases()
        {
            var share = new Rectangle(100, 100, 400, 300);
            // offScreen is listed as ink-aware but lies at 5000,5000, past the 640x480 display the
            // test expects.
            var offScreen = new Rectangle(5000, 5000, 100, 100);
            // The non-ink-aware region at 100,100 (50x50) comes first and covers the share's
            // top-left corner, so a start there is claimed by it.
            var regions = new HostRegions
            {
                RegionList = new List<HostRegion>
                {
                    new HostRegion { IsInkAware = false, RectangleList = new List<Rectangle> { new Rectangle(100, 100, 50, 50) } },
                    new HostRegion { IsInkAware = true, RectangleList = new List<Rectangle> { share, offScreen } },
                }
            };
            int injected = SBSDKFacade.Instance.Injected.Length;

            // The start 5050,5050 lies inside offScreen, which serves as the share here, and
            // inside an ink-aware region, but on no screen, so the stroke is refused.
            Assert.False(Stroke(AnnotationType.Pen, 2, 5050, 5050).InjectAnnotation(regions, offScreen));
            // The first region holding the start decides, though a later one is ink-aware.
            Assert.False(Stroke(AnnotationType.Pen, 2, 120, 120, 300, 300).InjectAnnotation(regions, share));
            // The start 300,300 is inside the share but outside the only region, which covers x
            // 400 to 499, so the stroke is refused.
            Assert.False(Stroke(AnnotationType.Pen, 2, 300, 300).InjectAnnotation(Regions(new Rectangle(400, 100, 100, 100)), share));
            Assert.Equal(injected, SBSDKFacade.Instance.Injected.Length);

            // Starts at 300,300, which is inside the share, on screen and first found in the
            // ink-aware region, so it is injected.
            Assert.True(Stroke(AnnotationType.Pen, 3, 300, 300, 310, 300).InjectAnnotation(regions, share));
            // Three points give one inner point, which the filter makes three, so 2 + 3 = 5
            // points. Width 0 is raised to 1.
            Assert.True(Stroke(AnnotationType.Highlighter, 0, 300, 300, 310, 300, 320, 300).InjectAnnotation(regions, share));
            Assert.True(Stroke(AnnotationType.Eraser, 8, 300, 300, 310, 300, 320, 300).InjectAnnotation(regions, share));
            // The unknown type 99 is refused and adds nothing, so exactly three strokes follow the
            // count taken above.
            Assert.False(Stroke((AnnotationType)99, 2, 300, 300).InjectAnnotation(regions, share));

            // Skips the strokes that were in the facade before this test, so only these three are
            // examined.
            SBSDKFacade.InjectedStroke[] strokes = SBSDKFacade.Instance.Injected.Skip(injected).ToArray();
            Assert.Equal(3, strokes.Length);
            // The pen is ink in its own width, neither highlighter nor eraser.
            Assert.False(strokes[0].IsHighlighter || strokes[0].IsEraser);
            Assert.Equal(3, strokes[0].Width);
            // The highlighter is filtered (one inner point gives three) and at least 1 wide.
            Assert.True(strokes[1].IsHighlighter && !strokes[1].IsEraser);
            Assert.Equal(0xFF0000u, strokes[1].Color);
            Assert.Equal(1, strokes[1].Width);
            Assert.Equal(5, strokes[1].Points.Length);
            // The eraser gets the points as they came.
            Assert.True(strokes[2].IsEraser);
            Assert.Equal(8, strokes[2].Width);
            Assert.Equal(new[] { 300.0, 310.0, 320.0 }, strokes[2].Points.Select(p => p.X));
        }

        /// <summary>
        /// Five points on y = 3 at x 0, 10, 20, 30 and 40. The ends are kept and each of the three
        /// inner points becomes three, so 2 + 3 * 3 = 11. A two-point line has no inner point and
        /// comes back unchanged.
        /// </summary>
        [Fact]
        public void FilterKeepsTheEndsAndTriplesEachInnerPoint()
        {
            var line = new Queue<System.Windows.Point>(Enumerable.Range(0, 5).Select(i => new System.Windows.Point(10 * i, 3)));
            // The Queue constructor copies the two points at once, and each call gets its own
            // filter, so filtering line cannot affect the two-point case.
            var two = new Queue<System.Windows.Point>(line.Take(2));

            var filtered = new MovingExpAverageFilter().FilterPoints(line).ToArray();

            Assert.Equal(two.ToArray(), new MovingExpAverageFilter().FilterPoints(two).ToArray());
            Assert.Equal(11, filtered.Length);
            Assert.Equal(line.First(), filtered.First());
            Assert.Equal(line.Last(), filtered.Last());
            // Y is constant, so every filtered Y must stay 3 to nine decimals.
            Assert.All(filtered, p => Assert.Equal(3, p.Y, 9));
            // The first inner point (10) gives 0, 10/9 and 80/27: the stroke lags behind the pen.
            Assert.Equal(new[] { 0, Math.Round(10.0 / 9, 6), Math.Round(80.0 / 27, 6) }, filtered.Skip(1).Take(3).Select(p => Math.Round(p.X, 6)));
        }
    }
}
