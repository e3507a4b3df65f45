/*
 * Checks XML text against an XSD schema, collecting every reported problem instead of stopping at
 * the first. All Create overloads end in the stream overload, which reads the schema once and
 * caches the validator under a key. Each Validate call makes its own message pool, then either
 * returns the joined messages or throws them together.
 */
namespace Evrano.Common.Data.Validation
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using Evrano.Common.Dev;
	using Evrano.Common.Extensions;

	public class XmlValidator : ValidatorBase
	{
	    public override bool Validate(string value, out string message)
		{
			XsdValidationMessagePool pool = ValidateActions(value);
			message = pool.GetMessage();
			return pool.IsValid();
		}

        public override void Validate(string value)
        {
            XsdValidationMessagePool pool = ValidateActions(value);
            pool.ThrowIfError();
        }

        private XsdValidationMessagePool ValidateActions(string value)
	    {
            XsdValidationMessagePool pool = new XsdValidationMessagePool();
            using (StringReader reader = new StringReader(value))
	        {
	            // Malformed XML throws here while parsing and never reaches the pool.
	            XPathDocument document = new XPathDocument(reader);
	            XPathNavigator navigator = document.CreateNavigator();
	            // Given a handler, problems go to the pool instead of being thrown; severity is
	            // ignored, so warnings also make the result invalid.
	            navigator.CheckValidity(schemas, pool.ValidateMessage);
	        }
            return pool;
	    }

	    readonly XmlSchemaSet schemas = new XmlSchemaSet();
	    static readonly Dictionary<string, XmlValidator> validatorsCache = new Dictionary<string, XmlValidator>();
        static readonly object syncRoot = new object();

		/// <summary>
		/// Creates validator with given schemas
		/// </summary>
		/// <param name="schemaKey">used for caching, should be unique</param>
	    /// <param name="schemaStream">stream, containing schema data</param>
	    public static XmlValidator Create(string schemaKey, Stream schemaStream)
	    {
            AssertUtils.NotEmpty(schemaKey, "schemaKey");
	        AssertUtils.NotNull(schemaStream, "schemaStream");

	        XmlValidator validator;
	        // Check and insert share one lock, so concurrent calls with a new key build and cache
	        // a single validator.
	        lock (syncRoot)
	        {
	            // An existing key wins: the new stream is not read, even if it holds a different
	            // schema.
	            if (validatorsCache.ContainsKey(schemaKey)) 
	            {
	                return validatorsCache[schemaKey];
	            }

	            validator = new XmlValidator();

	            XsdValidationMessagePool pool = new XsdValidationMessagePool();
	            // Read errors go to the pool and are raised together by ThrowIfError below.
	            XmlSchema schema = XmlSchema.Read(schemaStream, pool.ValidateMessage);
	            validator.schemas.Add(schema);

	            pool.ThrowIfError();
	            // Cached only once its schema is read without errors, so no caller gets a validator
	            // without its schema.
	            validatorsCache[schemaKey] = validator;
	        }
            return validator;
	    }

	    public static XmlValidator Create(string schemaKey, string schemaPath)
	    {
            AssertUtils.NotEmpty(schemaPath, "schemaPath");
            // The file is opened even when schemaKey is already cached.
            using (FileStream stream = File.OpenRead(schemaPath))
	        {
	            return Create(schemaKey, stream);
	        }
	    }

	    public static XmlValidator Create(string schemaKey, Type typeInSchemaAssemblyRootNamespace, string schemaResourceKey)
	    {
            AssertUtils.NotNull(typeInSchemaAssemblyRootNamespace, "typeInSchemaAssemblyRootNamespace");
            AssertUtils.NotEmpty(schemaResourceKey, "schemaResourceKey");
            Type type = typeInSchemaAssemblyRootNamespace;
            // The name resolves within the type's namespace: a type in Foo.Schemas with key
            // Order.xsd finds Foo.Schemas.Order.xsd; a missing resource gives null.
            using (Stream stream = type.Assembly.GetManifestResourceStream(type, schemaResourceKey))
	        {
	            if (stream == null) {
                    throw new ArgumentException("Schema resource not found in specified assembly", "schemaResourceKey");
	            }
	            return Create(schemaKey, stream);
	        }
	    }

	    /// <summary>
	    /// Holds messages for one validation or schema read only.
	    /// </summary>
	    class XsdValidationMessagePool
		{
			readonly List<string> errors = new List<string>();

			public void ValidateMessage(object sender, ValidationEventArgs args)
			{
				errors.Add("{0}".F(args.Message));
			}

			public void ThrowIfError()
			{
				if (errors.Count > 0)
				{
					throw new XmlSchemaValidationException(errors.ToString("{0}\n"));
				}
			}

			public bool IsValid()
			{
				return errors.Count == 0;
			}

			public string GetMessage()
			{
				return string.Join(Environment.NewLine, errors.ToArray());
			}
		}
	}
}
