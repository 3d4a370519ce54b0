/*
 * Round-trips each client message type through MessageSerializer's XML string form and checks that
 * its exact type and its values survive. It also checks a ConferenceState whose HostProperties
 * hold another message's serialized XML. Text that is not a message must give false and a null
 * output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Messaging;
using Xunit;

namespace LorlaVan.Shared.Messaging.Tests
{
    public class MessageSerializerTests
    {
        /// <summary>
        /// Serializing and deserializing must both report true. Assert.IsType also fails on a
        /// subclass, so the exact runtime type must come back and not just something that is an
        /// IRemoteMessage.
        /// </summary>
        private static T RoundTrip<T>(T message) where T : IRemoteMessage
        {
            string xml;
            IRemoteMessage read;

            Assert.True(MessageSerializer.SerializeToXmlString(message, out xml));
            Assert.True(MessageSerializer.DeserializeXMLString(out read, xml));
            return Assert.IsType<T>(read);
        }

        [Fact]
        public void EveryMessageTypeKeepsItsTypeAndValues()
        {
            var guid = Guid.NewGuid();

            // 0xFF102030 has its top bit set, so this also checks that a colour beyond the signed
            // 32-bit range comes back unchanged.
            var header = RoundTrip(new AnnotationHeader { AnnotationGuid = guid, AnnotType = AnnotationType.Highlighter, Color = 0xFF102030, StrokeWidth = 7 });
            Assert.Equal(guid, header.AnnotationGuid);
            Assert.Equal(AnnotationType.Highlighter, header.AnnotType);
            Assert.Equal(0xFF102030, header.Color);
            Assert.Equal(7, header.StrokeWidth);

            // A fractional and a negative coordinate check that doubles come back exactly.
            var segment = RoundTrip(new AnnotationSegment { AnnotationGuid = guid, X = 10.5, Y = -3.25 });
            Assert.Equal(guid, segment.AnnotationGuid);
            Assert.Equal(10.5, segment.X);
            Assert.Equal(-3.25, segment.Y);

            Assert.Equal(guid, RoundTrip(new AnnotationFooter { AnnotationGuid = guid }).AnnotationGuid);

            var ack = RoundTrip(new AnnotationAcknowledgement { AnnotationGuid = guid, AckCode = AnnotationAcknowledgement.Acknowledgement_Code.ACK });
            Assert.Equal(guid, ack.AnnotationGuid);
            Assert.Equal(AnnotationAcknowledgement.Acknowledgement_Code.ACK, ack.AckCode);

            // Rectangle compares by value, so X, Y, width and height must all survive.
            Assert.Equal(new Rectangle(1, 2, 1920, 1080), RoundTrip(new ScreenBounds { Bounds = new Rectangle(1, 2, 1920, 1080) }).Bounds);

            // Two regions with different flags and different rectangle counts check that the list
            // order and each nested list come back intact.
            var regions = RoundTrip(new HostRegions
            {
                RegionList = new List<HostRegion>
                {
                    new HostRegion { IsInkAware = false, RectangleList = new List<Rectangle> { new Rectangle(0, 0, 5, 5) } },
                    new HostRegion { IsInkAware = true, RectangleList = new List<Rectangle> { new Rectangle(10, 20, 30, 40), new Rectangle(50, 60, 70, 80) } }
                }
            });
            Assert.Equal(2, regions.RegionList.Count);
            Assert.False(regions.RegionList[0].IsInkAware);
            Assert.Equal(new[] { new Rectangle(0, 0, 5, 5) }, regions.RegionList[0].RectangleList);
            Assert.True(regions.RegionList[1].IsInkAware);
            Assert.Equal(new[] { new Rectangle(10, 20, 30, 40), new Rectangle(50, 60, 70, 80) }, regions.RegionList[1].RectangleList);

            var change = RoundTrip(new StateChange { PropertyName = "inkingstatus", PropertyValue = "True" });
            Assert.Equal("inkingstatus", change.PropertyName);
            Assert.Equal("True", change.PropertyValue);

            // ConferenceStateRequest carries no values, so only its type is checked, inside
            // RoundTrip.
            RoundTrip(new ConferenceStateRequest());

            // The empty value for b checks that an empty string survives next to a non-empty one.
            var properties = new HostProperties();
            properties.Add("a", "1");
            properties.Add("b", "");
            Assert.Equal(properties, RoundTrip(properties));
        }

        [Fact]
        public void ConferenceStateCarriesHostPropertiesHoldingSerializedMessages()
        {
            string boundsXml;
            Assert.True(MessageSerializer.SerializeToXmlString(new ScreenBounds { Bounds = new Rectangle(0, 0, 800, 600) }, out boundsXml));
            var properties = new HostProperties();
            properties.Add("ScreenBounds", boundsXml);

            var state = RoundTrip(new ConferenceState(true, properties));

            Assert.True(state.RemoteInkEnabled);
            // The keys must be exactly ScreenBounds, so the round trip adds no entries.
            Assert.Equal(new[] { "ScreenBounds" }, state.HostProperties.Keys);
            IRemoteMessage nested;
            Assert.True(MessageSerializer.DeserializeXMLString(out nested, state.HostProperties["ScreenBounds"]));
            Assert.Equal(new Rectangle(0, 0, 800, 600), Assert.IsType<ScreenBounds>(nested).Bounds);
        }

        /// <summary>
        /// Covers null, empty text, non-XML, truncated XML, an InkbotRequest element, and a
        /// StateChange whose PropertyName holds an element instead of text. Each must return false
        /// and set the out value to null; a thrown exception fails the test.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("toast")]
        [InlineData("<ScreenBounds")]
        [InlineData("<InkbotRequest><IsInkEnabled>true</IsInkEnabled></InkbotRequest>")]
        [InlineData("<StateChange xmlns='http://schemas.datacontract.org/2004/07/LorlaVan.Shared.Messaging'><PropertyName><x/></PropertyName></StateChange>")]
        public void TextThatIsNoMessageGivesFalse(string text)
        {
            IRemoteMessage message;

            Assert.False(MessageSerializer.DeserializeXMLString(out message, text));
            Assert.Null(message);
        }
    }
}
