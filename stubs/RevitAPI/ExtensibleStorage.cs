// Stand-in for Revit: extensible storage, schemas of simple fields and entities kept on elements.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        static readonly Dictionary<Guid, Schema> schemas = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, Dictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            Fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        internal Dictionary<string, Type> Fields { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (schemas) return schemas.TryGetValue(guid, out var s) ? s : null;
        }

        internal static Schema Register(Schema schema)
        {
            lock (schemas)
            {
                if (schemas.ContainsKey(schema.GUID)) throw new InvalidOperationException("A schema with this GUID already exists.");
                return schemas[schema.GUID] = schema;
            }
        }
    }

    public class SchemaBuilder
    {
        readonly Guid guid;
        readonly Dictionary<string, Type> fields = new Dictionary<string, Type>();
        string name;

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            // The stub stores any schema name as given, whereas Revit's SetSchemaName throws on a
            // name that is not valid.
            name = schemaName;
            return this;
        }

        /// <summary>
        /// Returns nothing in this stub, whereas Revit returns a FieldBuilder.
        /// </summary>
        public void AddSimpleField(string fieldName, Type fieldType) => fields.Add(fieldName, fieldType);

        public Schema Finish() => Schema.Register(new Schema(guid, name, fields));
    }

    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal Entity() { }

        public Entity(Schema schema) { Schema = schema; }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public void Set<FieldType>(string fieldName, FieldType value)
        {
            CheckField(fieldName, typeof(FieldType));
            values[fieldName] = value;
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            CheckField(fieldName, typeof(FieldType));
            return values.TryGetValue(fieldName, out var v) ? (FieldType)v : default;
        }

        void CheckField(string fieldName, Type type)
        {
            if (Schema == null) throw new InvalidOperationException("The entity is not valid.");
            if (!Schema.Fields.TryGetValue(fieldName, out var t) || t != type)
                throw new ArgumentException($"The schema has no field {fieldName} of type {type.Name}.");
        }
    }
}
