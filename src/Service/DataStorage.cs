/*
 * GetData gives null at each missing step (no schema, no valid entity, empty text), so callers
 * such as GetDataArea put their own defaults in its place. SetData changes the element, so it must
 * run inside an open transaction. It creates the schema on the first write of a GUID, and every
 * later read and write of that GUID uses that schema.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Zenvavan.Service
{
    /// <summary>
    /// Keeps an object on a Revit element in extensible storage: one schema per GUID with a single
    /// field that holds the object serialised as XML. Document data lives on its project
    /// information.
    /// </summary>
    public static class DataStorage
    {
        const string FieldName = "Data";

        public static T GetData<T>(this Document doc, Guid guid) where T : class
        {
            return doc.ProjectInformation.GetData<T>(guid);
        }

        public static void SetData<T>(this Document doc, Guid guid, T data) where T : class
        {
            doc.ProjectInformation.SetData(guid, data);
        }

        public static void DeleteData(this Document doc, Guid guid)
        {
            doc.ProjectInformation.DeleteData(guid);
        }

        public static T GetData<T>(this Element element, Guid guid) where T : class
        {
            // The lookup is null until some SetData has created the schema, so data that was never
            // stored reads as null.
            var schema = Schema.Lookup(guid);
            if (schema == null) return null;
            var entity = element.GetEntity(schema);
            // An element that was never given this schema yields an entity that is not valid.
            if (!entity.IsValid()) return null;
            var text = entity.Get<string>(FieldName);
            if (string.IsNullOrEmpty(text)) return null;
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                // The cast holds only when T is the type that was written, since the XML carries
                // that type's data contract.
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        public static void SetData<T>(this Element element, Guid guid, T data) where T : class
        {
            // The schema is built only on the first write for a GUID and reused after that.
            var schema = Schema.Lookup(guid) ?? CreateSchema(guid);
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, data);
            }
            var entity = new Entity(schema);
            entity.Set(FieldName, text.ToString());
            // SetEntity replaces any entity of the same schema already on the element, so a write
            // overwrites the whole stored object.
            element.SetEntity(entity);
        }

        public static void DeleteData(this Element element, Guid guid)
        {
            var schema = Schema.Lookup(guid);
            if (schema != null) element.DeleteEntity(schema);
        }

        static Schema CreateSchema(Guid guid)
        {
            var builder = new SchemaBuilder(guid);
            // Format N writes the GUID as 32 hex digits without hyphens, so each GUID gets its own
            // schema name.
            builder.SetSchemaName("TalvaVel" + guid.ToString("N"));
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }
    }
}
