namespace Evrano.Common.Data
{
	using System;
	using System.IO;												
	using System.Text;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using Evrano.Common.Data.Validation;
	using Evrano.Common.Dev;
	using Evrano.Common.Logging;

	/// <summary>
	///   This is a base class for all data access layer entities.
	///   Once Data Access Layer was designed as an entity layer.
	///   This class performs default implementation of serialization, CSV method and etc.
	/// </summary>
	/// <typeparam name="T">Aggregated Business Data</typeparam>
	public class EntityBase<T> : IValidatable
	{
		/// <summary>
		///   Logger.
		/// </summary>
		private readonly Log logger;

		/// <summary>
		///   Accessible for children log.
		/// </summary>
		protected Log Logger
		{
			get { return logger; }
		}

		/// <summary>
		///   Default constructor, to initialize valid logger object
		/// </summary>
		protected EntityBase()
		{
			// The logger is named after the runtime type, so each derived entity logs under its
			// own class name rather than EntityBase.
			logger = Log.For(GetType().Name);
		}

		#region Serialization

		/// <summary>
		///   Serializes the specified aggregated business data default encoding.
		/// </summary>
		/// <returns>Serialized string.</returns>
		public virtual string Serialize()
		{
			return Serialize(Encoding.Unicode);
		}

		/// <summary>
		///   Serializes the specified aggregated business data with specified encoding.
		/// </summary>
		/// <returns>Serialized string.</returns>
		public virtual string Serialize(Encoding encoding)
		{
			return Serialize(this, encoding);
		}

		/// <summary>
		///   Serialized with specified encoding
		/// </summary>
		public static string Serialize(object instance, Encoding encoding)
		{
			AssertUtils.NotNull(encoding, "encoding");
			// The serializer is built for the runtime type of the instance, so derived members are
			// written even when the static type is a base class.
			XmlSerializer serializer = new XmlSerializer(instance.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				using (StreamWriter writer = new StreamWriter(stream, encoding))
				{
					serializer.Serialize(writer, instance);
					// The writer is not flushed before rewinding, so anything still held in its
					// buffer is not seen by the reader.
					stream.Seek(0, SeekOrigin.Begin);
					using (StreamReader reader = new StreamReader(stream, encoding))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}

		/// <summary>
		///   Deserializes the instance from the specified source stream with default encoding
		/// </summary>
		public static T Deserialize(string source)
		{
			return Deserialize(source, Encoding.Unicode);
		}

		/// <summary>
		///   Deserializes the instance from the specified source stream with specified encoding
		/// </summary>
		public static T Deserialize(string source, Encoding encoding)
		{
			AssertUtils.NotNull(encoding, "encoding");
			// Deserialization targets T, not the runtime type, so the XML root must match T.
			XmlSerializer serializer = new XmlSerializer(typeof (T));
			using (MemoryStream stream = new MemoryStream())
			{
				using (StreamWriter writer = new StreamWriter(stream, encoding))
				{
					writer.Write(source);
					// Flush before rewinding; otherwise the reader would see an empty or partial
					// stream.
					writer.Flush();
					stream.Seek(0, SeekOrigin.Begin);
					using (StreamReader reader = new StreamReader(stream, encoding))
					{
						using (XmlReader xmlReader = XmlReader.Create(reader))
						{
							// Any node, element, attribute or reference the serializer cannot map
							// aborts loading with a schema validation exception instead of being
							// silently dropped.
							XmlDeserializationEvents events = new XmlDeserializationEvents();
							events.OnUnknownNode += OnUnknownNode;
							events.OnUnknownElement += OnUnknownElement;
							events.OnUnknownAttribute += OnUnknownAttribute;
							events.OnUnreferencedObject += OnUnreferencedObject;

							return (T)serializer.Deserialize(xmlReader, events);
						}
					}
				}
			}
		}

		private static void OnUnreferencedObject(object sender, UnreferencedObjectEventArgs e)
		{
			throw new XmlSchemaValidationException("Unreferenced Object: " + e.UnreferencedId);
		}

		private static void OnUnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			// A noNamespaceSchemaLocation attribute is tolerated so files that point at their XSD
			// still load.
			if (e.Attr.LocalName != "noNamespaceSchemaLocation")
			{
				throw new XmlSchemaValidationException("Unknown Attribute: " + e.Attr.Name);
			}
		}

		private static void OnUnknownElement(object sender, XmlElementEventArgs e)
		{
			throw new XmlSchemaValidationException("Unknown element: " + e.Element.Name);
		}

		private static void OnUnknownNode(object sender, XmlNodeEventArgs e)
		{
			if (e.LocalName != "noNamespaceSchemaLocation")
			{
				throw new XmlSchemaValidationException("Unknown node: " + e.Name);
			}
		}

		#endregion

		#region Real saving\loading methods

		/// <summary>
		///   Saves to specified file
		/// </summary>
		/// <param name="fileName">Output file name</param>
		/// <param name="exception">Exception where error will arise</param>
		/// <returns>Success status</returns>
		public virtual bool SaveToFile(string fileName, out Exception exception)
		{
			// Any exception from saving is captured and returned through the out parameter, so
			// this overload never throws.
			exception = null;
			try
			{
				SaveToFile(fileName);
				return true;
			}
			catch (Exception ex)
			{
				exception = ex;
				return false;
			}
		}
		
		/// <summary>
		///   Saves to specified file
		/// </summary>
		/// <param name="fileName">Output file name</param>		
		public virtual void SaveToFile(string fileName)
		{
			// The file is written by FileInfo.CreateText, which uses UTF-8, while Serialize uses
			// UTF-16 by default; LoadFromFile must therefore be given the matching encoding by the
			// caller.
			string str = Serialize();
			FileInfo fileInfo=new FileInfo(fileName);
			using (StreamWriter sw = fileInfo.CreateText())
				sw.WriteLine(str);
		}

		/// <summary>
		///   Loads from file
		/// </summary>
		/// <param name="encoding">Input file encoding</param>
		/// <param name="fileName">Input file name</param>
		/// <returns>Returns loaded business</returns>
		public static T LoadFromFile(string fileName, Encoding encoding)
		{
			AssertUtils.NotNull(encoding, "encoding");
			using (FileStream sr = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			using (StreamReader txtReader = new StreamReader(sr, encoding))
			{
				string str = txtReader.ReadToEnd();
				// The text is re-encoded with the same encoding before parsing, so the encoding
				// passed here is used both for reading and for deserialization.
				return Deserialize(str, encoding);
			}
		}

		#endregion
		#region Validation

		/// <summary>
		///   Validate the business object
		/// </summary>
		/// <exception cref="BusinessFormatException"/>
		public virtual void Validate(ValidationVisitor validator)
		{
		}

		/// <summary>
		/// Collects all messages through the visitor first, then throws once, so the caller sees
		/// every rule failure together.
		/// </summary>
		public virtual void Validate()
		{
			ValidationVisitor validationVisitor = new ValidationVisitor();
			Validate(validationVisitor);
			validationVisitor.Throw();
		}

		protected string ValidateInt(string value, string desiredMessage)
		{
			string message;
			bool valid = new IntValidator().Validate(value, out message);
			// Returns null when valid; otherwise the caller's message wins over the validator's
			// own message when one is given.
			return valid ? null : desiredMessage ?? message;
		}

		protected string ValidateDateTime(string value, string desiredMessage)
		{
			string message;
			// The "s" format expects sortable date-time text such as 2010-05-01T13:45:00.
			bool valid = new DateTimeValidator("s").Validate(value, out message);
			return valid ? null : desiredMessage ?? message;
		}
		#endregion
	}
}
