/*
 * Metadata for one field: display name, id, required flag, schema, allowed operations, and allowed
 * values kept as untyped objects.
 */
using RestSharp;
using System;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraFieldMeta
    {
        public string name { get; set; }
        public string fieldId { get; set; }
        public Boolean required { get; set; }
        public JiraFieldSchema schema { get; set; }
        public List<String> operations { get; set; }
        public List<Object> allowedValues { get; set; }
    }
}
