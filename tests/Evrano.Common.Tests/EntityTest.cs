/*
 * Tests round-trip Person, an EntityBase subclass, through XML strings and files. They also check
 * that deserialization rejects unknown elements and attributes but accepts a schema-location
 * attribute, and that Validate gathers every field message into one ValidationException. Further
 * tests cover the integer and DateTime validators, ValidationVisitor, XmlValidator instances
 * cached by name, and JSON deserialization. Person is also reused by HelpersTest for list
 * comparison.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Evrano.Common.Data;
using Evrano.Common.Data.Validation;
using Xunit;

namespace Evrano.Common.Tests
{
  public class EntityTest
  {
    /// <summary>
    /// Age and Born are strings so that invalid input can be stored and then reported by Validate
    /// instead of failing on assignment.
    /// </summary>
    public class Person : EntityBase<Person>, IComparable
    {
      public string Name { get; set; }
      public string Age { get; set; }
      public string Born { get; set; }

      /// <summary>
      /// Appends the outcome of each field check to the visitor. A null message selects the
      /// validator's default text, so Age "x" and Born "May" produce "'x' is not a valid integer
      /// value bad birth date".
      /// </summary>
      public override void Validate(ValidationVisitor validator)
      {
        validator.AppendError(ValidateInt(Age, null));
        // The leading space is what separates this message from the previous one, because the
        // visitor joins messages with no separator.
        validator.AppendError(ValidateDateTime(Born, " bad birth date"));
      }

      public int CompareTo(object other)
      {
        // Ordinal comparison by Name only. The cast throws InvalidCastException for a non-Person
        // argument, and HelpersTest's list comparison relies on this Name ordering.
        return string.CompareOrdinal(Name, ((Person)other).Name);
      }
    }

    public class Point
    {
      public int X { get; set; }
      public string Label { get; set; }
    }

    /// <summary>
    /// Valid against the embedded Person.xsd, since every XmlValidator in the resource test accepts
    /// it.
    /// </summary>
    private const string PersonXml = "<Person><Name>Ann</Name><Age>7</Age></Person>";

    [Fact]
    public void EntitySerializesSavesAndLoads()
    {
      var ann = new Person { Name = "Ann", Age = "7", Born = "2010-05-01T13:45:00" };
      // The parameterless Serialize writes a utf-16 declaration, while the Encoding overload
      // writes that encoding's name.
      string unicode = ann.Serialize();
      Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>", unicode);
      Assert.Contains("<Born>2010-05-01T13:45:00</Born>", unicode);
      Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", ann.Serialize(Encoding.UTF8));
      Assert.Equal("Ann", Person.Deserialize(unicode).Name);
      Assert.Equal("7", Person.Deserialize(ann.Serialize(Encoding.UTF8), Encoding.UTF8).Age);

      // A GUID file name keeps concurrent runs from overwriting each other's files.
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
      ann.SaveToFile(file);
      // A file written by the one-argument SaveToFile is expected to load back with UTF-8.
      Assert.Equal("2010-05-01T13:45:00", Person.LoadFromFile(file, Encoding.UTF8).Born);
      File.Delete(file);

      Exception error;
      // The out-parameter overload reports failure through its return value and error instead of
      // throwing, and sets error to null on success.
      Assert.True(ann.SaveToFile(file, out error));
      Assert.Null(error);
      // A path inside a directory that does not exist makes the save fail with
      // DirectoryNotFoundException.
      Assert.False(ann.SaveToFile(Path.Combine(file + ".missing", "a.xml"), out error));
      Assert.IsType<DirectoryNotFoundException>(error);
      File.Delete(file);
    }

    [Fact]
    public void DeserializeRejectsUnknownNodesButSchemaLocation()
    {
      // xsi:noNamespaceSchemaLocation is the one unknown node tolerated, so documents that point
      // at their schema still load.
      const string withLocation = "<Person xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"p.xsd\"><Name>Ann</Name></Person>";
      Assert.Equal("Ann", Person.Deserialize(withLocation).Name);

      // Unknown elements and attributes both surface as InvalidOperationException wrapping an
      // XmlSchemaValidationException.
      var element = Assert.Throws<InvalidOperationException>(() => Person.Deserialize("<Person><Nick>A</Nick></Person>"));
      Assert.IsType<XmlSchemaValidationException>(element.InnerException);
      var attribute = Assert.Throws<InvalidOperationException>(() => Person.Deserialize("<Person nick=\"A\" />"));
      Assert.IsType<XmlSchemaValidationException>(attribute.InnerException);
    }

    [Fact]
    public void EntityValidationCollectsEveryMessage()
    {
      // Name is never checked, so a Person without one still passes.
      new Person { Age = "7", Born = "2010-05-01T13:45:00" }.Validate();
      var error = Assert.Throws<ValidationException>(() => new Person { Age = "x", Born = "May" }.Validate());
      Assert.Equal("'x' is not a valid integer value bad birth date", error.Message);
    }

    [Fact]
    public void ValidatorsCheckValues()
    {
      string message;
      Assert.True(new IntValidator().Validate("12", out message));
      Assert.False(new IntValidator().Validate("1.5", out message));
      Assert.Equal("'1.5' is not a valid integer value", message);

      var exact = new DateTimeValidator(new[] { "yyyyMMdd" }) { ValidateExactOnly = true };
      Assert.True(exact.Validate("20100501", out message));
      Assert.False(exact.Validate("2010-05-01", out message));
      Assert.Equal("'2010-05-01' is not a correct DateTime value", message);
      Assert.True(new DateTimeValidator().Validate("2010-05-01", out message));
      Assert.True(new DateTimeValidator("s").Validate("2010-05-01T13:45:00", out message));

      // The overload without an out parameter throws ValidationException instead of returning
      // false.
      new IntValidator().Validate("3");
      Assert.Equal("'a' is not a valid integer value", Assert.Throws<ValidationException>(() => new IntValidator().Validate("a")).Message);

      // A fresh visitor reports success and Throw does nothing. Exception messages and plain
      // strings are then concatenated as is, "one;" plus "two" giving "one;two".
      var visitor = new ValidationVisitor();
      Assert.True(visitor.GetStatus());
      visitor.Throw();
      visitor.AppendError(new Exception("one;"));
      visitor.AppendError("two");
      Assert.False(visitor.GetStatus());
      Assert.Equal("one;two", Assert.Throws<ValidationException>(() => visitor.Throw()).Message);
    }

    [Fact]
    public void XmlValidatorComesFromStreamFileAndResource()
    {
      string schema;
      // Person.xsd is an embedded resource named relative to EntityTest's namespace.
      using (var reader = new StreamReader(typeof(EntityTest).Assembly.GetManifestResourceStream(typeof(EntityTest), "Person.xsd")))
        schema = reader.ReadToEnd();
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xsd");
      File.WriteAllText(file, schema);

      XmlValidator fromStream = XmlValidator.Create("person-stream", new MemoryStream(Encoding.UTF8.GetBytes(schema)));
      // Create caches by name, so this call returns the first instance and ignores the empty
      // stream.
      Assert.Same(fromStream, XmlValidator.Create("person-stream", new MemoryStream()));
      foreach (XmlValidator validator in new[] { fromStream, XmlValidator.Create("person-file", file), XmlValidator.Create("person-resource", typeof(EntityTest), "Person.xsd") })
      {
        string message;
        // All three sources hold the same schema text, so each must accept and reject the same
        // documents.
        Assert.True(validator.Validate(PersonXml, out message));
        Assert.False(validator.Validate("<Person><Name>Ann</Name><Age>x</Age></Person>", out message));
        Assert.Contains("Age", message);
        validator.Validate(PersonXml);
        // The overload without out throws XmlSchemaValidationException, here for an empty Person.
        Assert.Throws<XmlSchemaValidationException>(() => validator.Validate("<Person />"));
      }
      Assert.Throws<ArgumentException>(() => XmlValidator.Create("person-none", typeof(EntityTest), "None.xsd"));
      // A failed Create does not cache "person-retry", so the same name works with the file on the
      // next line.
      Assert.Throws<XmlException>(() => XmlValidator.Create("person-retry", new MemoryStream(Encoding.UTF8.GetBytes("<xs:schema"))));
      Assert.Throws<XmlSchemaValidationException>(() => XmlValidator.Create("person-retry", file).Validate("<Person />"));
      File.Delete(file);
    }

    [Fact]
    public void JsonDeserializes()
    {
      Point point = JsonSerializer.Deserialize<Point>("{\"X\":3,\"Label\":\"caf\u00e9\"}");
      Assert.Equal(3, point.X);
      Assert.Equal("caf\u00e9", point.Label);
    }
  }
}
