/*
 * Reads S3 settings from a connection string of semicolon-separated key=value pairs, such as
 * AccessKeyId=...;SecretAccessKey=...;BucketName=..., using DbConnectionStringBuilder for the
 * parsing. TryParse requires those three keys. ApplyTo copies every key whose name matches an
 * AmazonS3Config property onto a config object.
 */
using System;
using Amazon.S3;

using System.Data.Common;
using System.Reflection;
using System.ComponentModel;
using System.Linq;

namespace aqua.DataAccess.Attachments
{
   internal class S3ConnectionString
   {
      private const string _accessKeyId = "AccessKeyId";
      private const string _bucketName = "BucketName";
      private const string _secretAccessKey = "SecretAccessKey";

      private readonly DbConnectionStringBuilder _builder;

      private S3ConnectionString(DbConnectionStringBuilder builder)
      {
         this._builder = builder;
      }

      public static bool TryParse(string connectionString, out S3ConnectionString amazonS3Connection)
      {
         var builder = new DbConnectionStringBuilder();
         try
         {
            // A malformed string makes the builder throw ArgumentException, which becomes a false
            // result with a null output.
            builder.ConnectionString = connectionString;
            amazonS3Connection = new S3ConnectionString(builder);

            // Key lookup in the builder ignores case. A missing required key returns false.
            if (!builder.ContainsKey(_accessKeyId) ||
                !builder.ContainsKey(_bucketName) ||
                !builder.ContainsKey(_secretAccessKey))
               return false;

            return true;
         }
         catch (ArgumentException)
         {
            amazonS3Connection = null;
            return false;
         }

      }

      public void ApplyTo(AmazonS3Config s3Config)
      {
         var properties = typeof(AmazonS3Config).GetProperties(BindingFlags.Instance | BindingFlags.Public);

         foreach (string key in _builder.Keys)
         {
            object value = _builder[key];
            // Keys match property names ignoring case, so ServiceURL=... sets ServiceURL. Keys
            // without a matching public instance property are skipped.
            PropertyInfo property = properties.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));

            if (property != null)
            {
               // The property type's TypeDescriptor converter turns the string value into that
               // type, for example "true" into a bool. An unconvertible value throws.
               object convertedValue = TypeDescriptor.GetConverter(property.PropertyType).ConvertFrom(value);
               property.SetValue(s3Config, convertedValue);
            }
         }
      }

      public string AccessKeyId => (string)_builder[_accessKeyId];

      public string SecretAccessKey => (string)_builder[_secretAccessKey];

      public string BucketName => (string)_builder[_bucketName];
   }
}
