/*
 * Builds the object schemas for the system lists: the combined verbs schema, which carries only a
 * name, the verb request and verb response schemas, and the notification schema. Each call returns
 * a new instance keyed on the id property, with properties in the order they are added. Names and
 * types come from OverDriveSchema and three Type objects resolved once in static fields.
 */
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;

namespace Sage.OverDrive.Office365
{
    public static class SystemObjectSchemaFactory
    {
        /// <summary>
        /// Resolved by name once per process; for these core types the results match
        /// typeof(string), typeof(bool) and typeof(DateTime).
        /// </summary>
        private static Type stringType = Type.GetType("System.String");
        private static Type booleanType = Type.GetType("System.Boolean");
        private static Type datetimeType = Type.GetType("System.DateTime");

        public static ObjectSchema GetVerbsCombinedSchema()
        {
            // Carries a name only; Key and Properties are left unset.
            return new ObjectSchema { Name = OverDriveSchema.verbs };
        }

        /// <summary>
        /// Request schema "verbRequest" with nine properties in this order: id, created,
        /// lastModified, extensionProperties, verb, payload, hash, clientId, userId.
        /// </summary>
        public static ObjectSchema GetVerbSchema()
        {
            ObjectSchema schema = new ObjectSchema();
            List<PropertySchema> properties = new List<PropertySchema>();
            schema.Name = OverDriveSchema.sheetChangeRequests;
            // NOTE: This is letter case sesensitive! Do not change these to lower case!
            PropertySchema keyProperty = new PropertySchema(OverDriveSchema.sysid, stringType) { Name = OverDriveSchema.sysid };
            // Each property receives its name both as a constructor argument and again through
            // Name, with the same value.
            PropertySchema actionProperty = new PropertySchema(OverDriveSchema.sysverb, stringType) { Name = OverDriveSchema.sysverb };
            PropertySchema payloadProperty = new PropertySchema(OverDriveSchema.syspayload, stringType) { Name = OverDriveSchema.syspayload };
            PropertySchema hashProperty = new PropertySchema(OverDriveSchema.syshash, stringType) { Name = OverDriveSchema.syshash };
            PropertySchema createdOnProperty = new PropertySchema(OverDriveSchema.syscreated, datetimeType) { Name = OverDriveSchema.syscreated };
            // Typed as string here, while GetVerbResultsSchema types lastModified as DateTime.
            PropertySchema lastModifiedOnProperty = new PropertySchema(OverDriveSchema.syslastModified, stringType) { Name = OverDriveSchema.syslastModified };
            PropertySchema extensionProperties = new PropertySchema(OverDriveSchema.extensionProperties, stringType) { Name = OverDriveSchema.extensionProperties };
            PropertySchema clientIdProperty = new PropertySchema(OverDriveSchema.clientId, stringType) { Name = OverDriveSchema.clientId };
            PropertySchema userIdProperty = new PropertySchema(OverDriveSchema.userId, stringType) { Name = OverDriveSchema.userId };
            // Key and the first entry of Properties are the same instance.
            schema.Key = keyProperty;
            properties.Add(keyProperty);
            properties.Add(createdOnProperty);
            properties.Add(lastModifiedOnProperty);
            properties.Add(extensionProperties);
            properties.Add(actionProperty);
            properties.Add(payloadProperty);
            properties.Add(hashProperty);
            properties.Add(clientIdProperty);
            properties.Add(userIdProperty);
            // The array is fixed when built; adding to the list after this point would not reach
            // the schema.
            schema.Properties = properties.ToArray();
            return schema;
        }

        /// <summary>
        /// Response schema "verbResponse" with eleven properties in this order: id, created,
        /// extensionProperties, verb, payload, hash, clientId, userId, state, messages,
        /// lastModified.
        /// </summary>
        public static ObjectSchema GetVerbResultsSchema()
        {
            ObjectSchema schema = new ObjectSchema();
            List<PropertySchema> properties = new List<PropertySchema>();
            schema.Name = OverDriveSchema.sheetChangeResults;
            // NOTE: This is letter case sesensitive! Do not change these to lower case!
            PropertySchema keyProperty = new PropertySchema(OverDriveSchema.sysid, stringType) { Name = OverDriveSchema.sysid };
            PropertySchema actionProperty = new PropertySchema(OverDriveSchema.sysverb, stringType) { Name = OverDriveSchema.sysverb };
            PropertySchema payloadProperty = new PropertySchema(OverDriveSchema.syspayload, stringType) { Name = OverDriveSchema.syspayload };
            PropertySchema hashProperty = new PropertySchema(OverDriveSchema.syshash, stringType) { Name = OverDriveSchema.syshash };
            PropertySchema createdOnProperty = new PropertySchema(OverDriveSchema.syscreated, datetimeType) { Name = OverDriveSchema.syscreated };
            PropertySchema extensionProperties = new PropertySchema(OverDriveSchema.extensionProperties, stringType) { Name = OverDriveSchema.extensionProperties };
            PropertySchema clientIdProperty = new PropertySchema(OverDriveSchema.clientId, stringType) { Name = OverDriveSchema.clientId };
            PropertySchema userIdProperty = new PropertySchema(OverDriveSchema.userId, stringType) { Name = OverDriveSchema.userId };
            PropertySchema stateProperty = new PropertySchema(OverDriveSchema.verbState, stringType) { Name = OverDriveSchema.verbState };
            PropertySchema messagesProperty = new PropertySchema(OverDriveSchema.verbMessages, stringType) { Name = OverDriveSchema.verbMessages };
            // Here lastModified is DateTime-typed and is added last, after state and messages.
            PropertySchema lastModifiedProperty = new PropertySchema(OverDriveSchema.syslastModified, datetimeType) { Name = OverDriveSchema.syslastModified };
            // Key and the first entry of Properties are the same instance.
            schema.Key = keyProperty;
            properties.Add(keyProperty);

            properties.Add(createdOnProperty);
            properties.Add(extensionProperties);
            properties.Add(actionProperty);
            properties.Add(payloadProperty);
            properties.Add(hashProperty);
            properties.Add(clientIdProperty);
            properties.Add(userIdProperty);
            properties.Add(stateProperty);
            properties.Add(messagesProperty);
            properties.Add(lastModifiedProperty);
            schema.Properties = properties.ToArray();
            return schema;
        }

        /// <summary>
        /// Notification schema with two string properties, the id key and the message.
        /// </summary>
        public static ObjectSchema GetNotificationSchema()
        {
            ObjectSchema schema = new ObjectSchema();
            List<PropertySchema> properties = new List<PropertySchema>();
            schema.Name = OverDriveSchema.sheetNotifications;
            // NOTE: This is letter case sesensitive! Do not change these to lower case!
            PropertySchema keyProperty = new PropertySchema(OverDriveSchema.sysid, stringType) { Name = OverDriveSchema.sysid };
            PropertySchema messageProperty = new PropertySchema(OverDriveSchema.message, stringType) { Name = OverDriveSchema.message };
            schema.Key = keyProperty;
            properties.Add(keyProperty);
            properties.Add(messageProperty);
            schema.Properties = properties.ToArray();
            return schema;
        }
    }
}
