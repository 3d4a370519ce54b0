/*
 * Checks three parts of the shared model library. The text encoder must round-trip a string
 * containing a non-ASCII character and reject input that lacks its header. Deserializing an empty
 * response must throw ArgumentNullException. Schema validation must accept a serialized response
 * and reject a hand-written malformed one.
 */
using System;
using System.IO;
using Smart.ConnectorForLync.Shared;
using Smart.ConnectorForLync.Shared.Model;
using Xunit;

namespace Smart.ConnectorForLync.Shared.Tests
{
    public class ObfuscatorTests
    {
        [Fact]
        public void RoundTripsAndRejectsTextWithoutHeader()
        {
            string text = "<InkbotRequest>ü</InkbotRequest>";
            // The encoded form must differ from the input and decode back exactly, while a plain
            // word with no header must raise the decoder's own exception type.
            string encoded = Obfuscator.Obfuscate(text);

            Assert.NotEqual(text, encoded);
            Assert.Equal(text, Obfuscator.Deobfuscate(encoded));
            Assert.Throws<DeobfuscationException>(() => Obfuscator.Deobfuscate("toast"));
        }
    }

    public class InkbotModelTests
    {
        [Fact]
        public void DeserializeOfEmptyTextThrows()
        {
            Assert.Throws<ArgumentNullException>(() => InkbotResponse.Deserialize(""));
        }
    }

    public class ValidatorTests
    {
        private const string Schema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
            "<xs:element name='InkbotResponse'><xs:complexType><xs:sequence>" +
            "<xs:element name='InkConferenceURI' type='xs:string'/>" +
            "<xs:element name='ResponseCode' type='xs:int'/>" +
            "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        [Fact]
        public void AcceptsValidAndRejectsInvalidDocument()
        {
            // The validator reads the schema from a file path, so the inline schema goes into a
            // temporary file, which finally deletes even when an assertion fails.
            string xsdPath = Path.GetTempFileName();
            try
            {
                File.WriteAllText(xsdPath, Schema);

                Assert.True(Validator.ValidateXMLWithXSD(new InkbotResponse("sip:ink@example.test", 5001).Serialize(), xsdPath));
                // This document fails on two counts: InkConferenceURI is missing, and ResponseCode
                // holds text where the schema requires xs:int.
                Assert.False(Validator.ValidateXMLWithXSD("<InkbotResponse><ResponseCode>five</ResponseCode></InkbotResponse>", xsdPath));
            }
            finally
            {
                File.Delete(xsdPath);
            }
        }
    }
}
