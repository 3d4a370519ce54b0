/*
 * Checks an XML string against an XSD file and reports the outcome as true or false instead of
 * throwing. The input is parsed twice: first into an XmlDocument for well-formedness, then through
 * a validating reader.
 */
namespace Smart.ConnectorForLync.Shared
{
    using System;
    using System.IO;
    using System.Xml.Schema;

    using LorlaVan.Shared.Logging;

    public class Validator
    {
        public static bool ValidateXMLWithXSD(string xmlToValidate, string xsdFilePath)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                // A null resolver keeps loading from fetching external DTDs or entities.
                doc.XmlResolver = null;
                // Malformed XML throws here, before the schema file is even opened.
                doc.LoadXml(xmlToValidate);

                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.CloseInput = true;
                settings.ValidationType = System.Xml.ValidationType.Schema;
                settings.XmlResolver = null;

                XmlSchema schema;
                // A missing or unreadable XSD path also ends in the catch and returns false.
                using (FileStream SourceStream = File.OpenRead(xsdFilePath))
                {
                    schema = XmlSchema.Read(SourceStream, null);
                }

                settings.Schemas.Add(schema);

                // Besides the loaded XSD, these flags enable inline schemas, schemaLocation hints,
                // warnings and identity constraints (key, unique, keyref).
                settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema
                                                           | System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation
                                                           | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings
                                                           | System.Xml.Schema.XmlSchemaValidationFlags.ProcessIdentityConstraints;

                StringReader stringReader = new StringReader(xmlToValidate);
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stringReader, settings))
                {
                    while (reader.Read()) ;
                }

                Logger.Instance.Log("Input XML validated successfully against the xsd. XML recieved: " + xmlToValidate, MessageSeverity.Debug);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Input XML failed to be validated against the xsd. XML recieved: " + xmlToValidate, ex, MessageSeverity.Error);
                return false;
            }
        }
    }
}
