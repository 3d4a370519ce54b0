/*
 * Checks that the overlay rectangle reaches a subscriber that unsubscribes while the rectangle is
 * being calculated. The subclass subscribes in its constructor, removes its handler inside the
 * CalculateOverlayRectangle override, and records each rectangle it gets. The test calls the
 * non-public NotifyRectangleChanged through reflection and expects exactly one delivery.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using LorlaVan.Client.RemoteInkClient;
using Xunit;

namespace RemoteInkClient.Tests
{
    public class ConversationTests
    {
        /// <summary>The last subscriber leaves while the stage rectangle is being worked out.</summary>
        private class LeavingSubscriberController : LyncOverlayController
        {
            public readonly List<Rectangle?> Received = new List<Rectangle?>();

            public LeavingSubscriberController() : base(null)
            {
                OnOverlayWindowLocationChanged += Receive;
            }

            private void Receive(Rectangle? rect)
            {
                Received.Add(rect);
            }

            protected override Rectangle? CalculateOverlayRectangle()
            {
                OnOverlayWindowLocationChanged -= Receive;
                return new Rectangle(100, 50, 800, 600);
            }
        }

        [Fact]
        public void RectangleGoesToTheSubscriberThatLeavesDuringTheCalculation()
        {
            var controller = new LeavingSubscriberController();
            // NotifyRectangleChanged is an instance method that takes no arguments, so Invoke gets
            // null for its parameters.
            typeof(LyncOverlayController).GetMethod("NotifyRectangleChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);

            // The handler was removed before CalculateOverlayRectangle returned, yet the rectangle
            // must still arrive, and only once.
            Assert.Equal(new Rectangle?[] { new Rectangle(100, 50, 800, 600) }, controller.Received);
        }
    }
}
