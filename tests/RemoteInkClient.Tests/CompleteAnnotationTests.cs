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

        private static HostRegions Regions(Rectangle rectangle)
        {
            return new HostRegions
            {
                RegionList = new List<HostRegion> { new HostRegion { IsInkAware = true, RectangleList = new List<Rectangle> { rectangle } } }
            };
        }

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

            var outside = new CompleteAnnotation();
            outside.SetHeader(new AnnotationHeader { AnnotationGuid = Id, AnnotType = AnnotationType.Pen });
            outside.AddSegment(new AnnotationSegment { AnnotationGuid = Id, X = 99.5, Y = 200 });
            outside.AddSegment(new AnnotationSegment { AnnotationGuid = Id, X = 200, Y = 200 });
            outside.SetFooter(new AnnotationFooter { AnnotationGuid = Id });
            int injected = SBSDKFacade.Instance.Injected.Length;

            Assert.False(outside.InjectAnnotation(null, share));
            Assert.False(incomplete.InjectAnnotation(Regions(share), share));
            // Only the first point counts: it lies left of the share although the rest is inside.
            Assert.False(outside.InjectAnnotation(Regions(share), share));
            Assert.Equal(injected, SBSDKFacade.Instance.Injected.Length);
        }

        [Fact]
        public void FilterKeepsTheEndsAndTriplesEachInnerPoint()
        {
            var line = new Queue<System.Windows.Point>(Enumerable.Range(0, 5).Select(i => new System.Windows.Point(10 * i, 3)));
            var two = new Queue<System.Windows.Point>(line.Take(2));

            var filtered = new MovingExpAverageFilter().FilterPoints(line).ToArray();

            Assert.Equal(two.ToArray(), new MovingExpAverageFilter().FilterPoints(two).ToArray());
            Assert.Equal(11, filtered.Length);
            Assert.Equal(line.First(), filtered.First());
            Assert.Equal(line.Last(), filtered.Last());
            Assert.All(filtered, p => Assert.Equal(3, p.Y, 9));
            // The first inner point (10) gives 0, 10/9 and 80/27: the stroke lags behind the pen.
            Assert.Equal(new[] { 0, Math.Round(10.0 / 9, 6), Math.Round(80.0 / 27, 6) }, filtered.Skip(1).Take(3).Select(p => Math.Round(p.X, 6)));
        }
    }
}
