// Stand-in for the ink bot, the server application at ChatServer.InkBotUri that hands out ink
// conferences from the ink server's licence pool. Like every licence-server stand-in it always
// refuses: each InkbotRequest IM gets an InkbotResponse IM, both encoded with Obfuscator as the
// proxy sends and reads them; a host request gets LicenseNotAvailable, a viewer request
// RequestedInkConferenceNotFound, as no ink conference can exist. Other text gets no answer.
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Smart.ConnectorForLync.Shared;
using Smart.ConnectorForLync.Shared.Model;

namespace Microsoft.Lync.Model.StandIn
{
    internal class InkBot : ISessionMember
    {
        private readonly ChatServer _server;
        private readonly EventQueue _queue = new EventQueue();

        public InkBot(ChatServer server, Contact contact)
        {
            _server = server;
            Contact = contact;
        }

        public Contact Contact { get; private set; }

        public void MemberJoined(ISessionMember member)
        {
        }

        public void MessageArrived(Session session, ISessionMember sender, string text)
        {
            _queue.Post(() => Answer(session, text));
        }

        private void Answer(Session session, string text)
        {
            InkbotRequest request = ReadRequest(text);
            if (request == null)
            {
                return;
            }

            InkbotResponseCode code = request.RequesterType == RequesterType.Host
                ? InkbotResponseCode.LicenseNotAvailable
                : InkbotResponseCode.RequestedInkConferenceNotFound;
            string reply = Obfuscator.Obfuscate(new InkbotResponse(null, (int)code).Serialize());

            lock (_server.Sync)
            {
                if (session.Members.Contains(this))
                {
                    session.Send(this, reply);
                }
            }
        }

        /// <summary>
        /// Null unless the text is an encoded InkbotRequest.
        /// </summary>
        private static InkbotRequest ReadRequest(string text)
        {
            string xml;
            try
            {
                xml = Obfuscator.Deobfuscate(text);
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if (!new XmlSerializer(typeof(InkbotRequest)).CanDeserialize(reader))
                    {
                        return null;
                    }
                }
            }
            catch (DeobfuscationException)
            {
                return null;
            }
            catch (XmlException)
            {
                return null;
            }
            return InkbotRequest.Deserialize(xml);
        }
    }
}
