// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
namespace JIRC.Domain
{
    /// <summary>
    /// A Jira issue type.
    /// </summary>
    public class IssueType
    {
        public IssueType(long? id, string name, bool subtask, string description)
        {
            Id = id;
            Name = name;
            Subtask = subtask;
            Description = description;
        }

        public long? Id { get; }

        public string Name { get; }

        public bool Subtask { get; }

        public string Description { get; }
    }

    /// <summary>
    /// A Jira priority.
    /// </summary>
    public class Priority
    {
        public Priority(long id, string name)
        {
            Id = id;
            Name = name;
        }

        public long Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// A Jira resolution.
    /// </summary>
    public class Resolution
    {
        public Resolution(long id, string name)
        {
            Id = id;
            Name = name;
        }

        public long Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// A component of a Jira project.
    /// </summary>
    public class BasicComponent
    {
        public BasicComponent(long id, string name)
        {
            Id = id;
            Name = name;
        }

        public long Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// A version of a Jira project.
    /// </summary>
    public class JiraVersion
    {
        public JiraVersion(long? id, string name)
        {
            Id = id;
            Name = name;
        }

        public long? Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// A Jira field (system or custom) from rest/api/2/field.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Whether Jira defines the field itself or it is a custom field.
        /// </summary>
        public enum Type
        {
            Custom,
            System
        }

        public Field(string id, string name, Type fieldType, FieldSchema schema)
        {
            Id = id;
            Name = name;
            FieldType = fieldType;
            Schema = schema;
        }

        public string Id { get; }

        public string Name { get; }

        public Type FieldType { get; }

        /// <summary>
        /// The value type; null for fields Jira gives no schema.
        /// </summary>
        public FieldSchema Schema { get; }
    }

    /// <summary>
    /// The value type of a Jira field: type, custom type key and custom field id.
    /// </summary>
    public class FieldSchema
    {
        public FieldSchema(string type, string custom, long? customId)
        {
            Type = type;
            Custom = custom;
            CustomId = customId;
        }

        public string Type { get; }

        public string Custom { get; }

        public long? CustomId { get; }
    }
}
