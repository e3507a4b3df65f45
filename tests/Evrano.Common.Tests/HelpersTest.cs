/*
 * Exercises the string, sequence, dictionary, reflection, comparison, XML, parsing, Base64, date,
 * boolean and directory helpers through their return values. Each fact checks ordinary input
 * alongside the edge cases: null, empty, out of range and unequal lengths. Only
 * BooleansAndDirectories touches the file system, and it removes what it creates. Person comes
 * from EntityTest so that list comparison can use its Name-based CompareTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Evrano.Common.Extensions;
using Evrano.Common.Settings;
using Evrano.Common.UsefulTypes;
using Evrano.Common.Utility;
using Xunit;
using Person = Evrano.Common.Tests.EntityTest.Person;

namespace Evrano.Common.Tests
{
  public class HelpersTest
  {
    /// <summary>
    /// CollectionUtils writes an IStringRepresentable through GetString, which is how Code values
    /// become "x|y" and "k=v".
    /// </summary>
    public class Code : IStringRepresentable
    {
      public string Value;

      public string GetString()
      {
        return Value;
      }
    }

    /// <summary>
    /// Holds one List&lt;string&gt;, one List&lt;int&gt; and one plain string, so
    /// InitFor&lt;Holder, string&gt; can show that only the List&lt;string&gt; property is picked.
    /// </summary>
    public class Holder
    {
      public List<string> Names { get; set; }
      public List<int> Numbers { get; set; }
      public string Other { get; set; }
    }

    /// <summary>
    /// Pairs a value property with a list so that deep comparison covers both.
    /// </summary>
    public class Box
    {
      public int Size { get; set; }
      public List<int> Items { get; set; }
    }

    /// <summary>
    /// The tests show that properties listed in Comparing are skipped by CheckEqual: a differing
    /// Name passes, while a differing Size throws.
    /// </summary>
    [Comparing(new[] { "Name" })]
    public class Tag
    {
      public int Size { get; set; }
      public string Name { get; set; }
    }

    [Fact]
    public void StringExtensionsWorkOnText()
    {
      // Backslash, single quote, double quote, CR and LF each become a backslash escape.
      Assert.Equal("a\\\\b\\'c\\\"d\\r\\n", "a\\b'c\"d\r\n".JsonEscape());
      Assert.Equal("def", "".IfEmpty("def"));
      Assert.Equal("x", "x".IfEmpty("def"));
      Assert.Equal("", ((string)null).OrEmpty());
      Assert.Equal("a\tb\r\n", "a\u0001\tb\ud800\r\n".RemoveIllegalXmlChars());
      Assert.Equal("ab", "a/b\0".RemoveIllegalFileNameChars());
      Assert.Equal("ac", "abc".RemoveChars(new[] { 'b' }));
      // Matching is case-sensitive unless true is passed first.
      Assert.True("B".IsAnyOf("a", "B"));
      Assert.False("b".IsAnyOf("a", "B"));
      Assert.True("b".IsAnyOf(true, "a", "B"));
      Assert.Equal("1-2", "{0}-{1}".F(1, 2));
      // Each element is formatted with the pattern and the pieces are concatenated with no
      // separator.
      Assert.Equal("[1][2]", new[] { 1, 2 }.ToString("[{0}]"));
      int sum = 0;
      new[] { 1, 2, 3 }.ForEach(i => sum += i);
      Assert.Equal(6, sum);
      // Top must not enumerate the whole source, since the range holds int.MaxValue items.
      Assert.Equal(new[] { 1, 2 }, Enumerable.Range(1, int.MaxValue).Top(2));
      // Bottom returns the last items with the final one first.
      Assert.Equal(new[] { 3, 2 }, new[] { 1, 2, 3 }.Bottom(2));
      // Equal treats null and "" as equal and ignores case.
      Assert.True("".Equal(null));
      Assert.True("Ab".Equal("aB"));
      Assert.False("a".Equal(""));
      Assert.Equal("ab", "abc".Left(2));
      Assert.Equal("abc", "abc".Left(5));
      // Left clamps a count that is too large but throws for a negative one.
      Assert.Throws<ArgumentOutOfRangeException>(() => "abc".Left(-1));
      Assert.Equal("bc", "abc".Right(2));
      // Returns the text after index 2, so "abcdef" gives "def", and "" once the position passes
      // the end.
      Assert.Equal("def", "abcdef".ToEndAfterPos(2));
      Assert.Equal("", "abc".ToEndAfterPos(5));
      Assert.Equal(12, "12".ToInt(0));
      // A value that overflows int yields the supplied default.
      Assert.Equal(-1, "99999999999".ToInt(-1));
      Assert.Equal(DayOfWeek.Friday, "Friday".ToEnum<DayOfWeek>());
      Assert.Equal(0, "".GetLongHashCode());
      // The second half's hash fills the high 32 bits and the first half's hash is added: "abcd"
      // splits into "ab" and "cd".
      Assert.Equal(((long)"cd".GetHashCode() << 32) + "ab".GetHashCode(), "abcd".GetLongHashCode());
      Assert.Equal(new DateTime(2010, 5, 1), "2010-05-01".ToDateTime(DateTime.MinValue));
      Assert.Equal(DateTime.MinValue, "never".ToDateTime(DateTime.MinValue));
      Assert.Null(DBNull.Value.Null());
      // Returns the text between the markers that follow the key, "" when the markers are missing,
      // and null for null input.
      Assert.Equal("42", "id: <b>42</b>".FoundKeyValue("id", "<b>", "</b>"));
      Assert.Equal("", "id: 42".FoundKeyValue("id", "<b>", "</b>"));
      Assert.Null(((string)null).FoundKeyValue("id", "<b>", "</b>"));
      var failures = new ListWEx<int> { new ListItemContainer<int> { Item = 1, Exception = new Exception("x") } };
      Assert.Equal(1, new ForEachException<int>("failed", failures).Exceptions.Single().Item);
    }

    [Fact]
    public void CollectionHelpersCountJoinAndConvert()
    {
      // Null elements are not counted, so only "a" and "b" become keys.
      Dictionary<string, int> counts = new List<string> { "a", null, "b", "a" }.CountElements();
      Assert.Equal(2, counts["a"]);
      Assert.Equal(2, counts.Count);
      Assert.Equal(new[] { 1, 3 }, new List<int> { 3, 1, 3 }.Distinct().OrderBy(i => i));
      // Distinct keeps a single null.
      Assert.Equal(new[] { null, "a" }, new List<string> { "a", null, "a", null }.Distinct().OrderBy(s => s));
      Assert.Equal(2, new List<int> { 1, 2, 3 }.Count(i => i > 1));
      Assert.Equal("1, 2", new List<int> { 1, 2 }.Join(", "));
      Assert.Equal("a, , b", new List<string> { "a", null, "b" }.Join(", "));
      Assert.Equal("", new List<int>().Join(", "));
      // Five items in chunks of 2 give sizes 2, 2, 1, and the last chunk holds only 5.
      Assert.Equal(new[] { 2, 2, 1 }, new List<int> { 1, 2, 3, 4, 5 }.Chunk(2).Select(chunk => chunk.Count));
      Assert.Equal(new[] { 5 }, new List<int> { 1, 2, 3, 4, 5 }.Chunk(2)[2]);

      var json = new Dictionary<string, string> { { "a", "1" }, { "b", "x\"y" } };
      // Each pair becomes its own one-key object, and the quote in the value is escaped.
      Assert.Equal("[{\"a\":\"1\"},{\"b\":\"x\\\"y\"}]", json.ToJsonObjectsArray());
      Assert.Equal("[]", new Dictionary<string, string>().ToJsonObjectsArray());
      // TrySetValue changes only existing keys and never adds one.
      Assert.True(json.TrySetValue("a", "2"));
      Assert.False(json.TrySetValue("c", "3"));
      Assert.Equal("2", json["a"]);
      Assert.False(json.ContainsKey("c"));

      Assert.Equal("a;b", CollectionUtils.ListToString(new[] { "a", "b" }, ";"));
      Assert.Equal("", CollectionUtils.ListToString(new string[0], ";"));
      Assert.Equal("x|y", CollectionUtils.ListToString(new[] { new Code { Value = "x" }, new Code { Value = "y" } }, "|"));
      Assert.Equal("k=v", CollectionUtils.DictionaryToString(new Dictionary<Code, Code> { { new Code { Value = "k" }, new Code { Value = "v" } } }, "=", ";"));
      Assert.Equal("a=1;b=2", CollectionUtils.DictionaryToString(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, "=", ";", i => i.ToString()));
      // A null value is written as empty text.
      Assert.Equal("a=;b=2", CollectionUtils.DictionaryToString(new Dictionary<string, string> { { "a", null }, { "b", "2" } }, "=", ";"));

      var properties = new List<PropertyInfo>();
      // Collects the properties of type List<string>, which excludes Numbers and Other.
      properties.InitFor<Holder, string>();
      Assert.Equal("Names", properties.Single().Name);
      var names = new List<string>();
      properties.DoActionForEachProperty<string>(names.Add, new Holder { Names = new List<string> { "p", "q" } });
      // A Holder whose Names is null adds nothing and does not throw.
      properties.DoActionForEachProperty<string>(names.Add, new Holder());
      Assert.Equal(new[] { "p", "q" }, names);
    }

    [Fact]
    public void ObjectsCompareByValue()
    {
      // IsEqualTo compares list contents element by element, not references.
      Assert.True(new Box { Size = 1, Items = new List<int> { 1, 2 } }.IsEqualTo(new Box { Size = 1, Items = new List<int> { 1, 2 } }));
      Assert.False(new Box { Size = 1, Items = new List<int> { 1, 2 } }.IsEqualTo(new Box { Size = 1, Items = new List<int> { 1, 3 } }));
      Assert.True(((Box)null).IsEqualTo(null));
      Assert.False(new Box().IsEqualTo(null));
      // Unequal lengths compare unequal in either order.
      Assert.False(new List<int> { 1, 2 }.IsEqualTo(new List<int> { 1, 2, 3 }));
      Assert.False(new List<int> { 1, 2, 3 }.IsEqualTo(new List<int> { 1, 2 }));

#pragma warning disable 618
      new Tag { Size = 1, Name = "a" }.CheckEqual(new Tag { Size = 1, Name = "b" });
      ArgumentException mismatch = Assert.Throws<ArgumentException>(() => new Tag { Size = 1 }.CheckEqual(new Tag { Size = 2 }));
      ArgumentException shorter = Assert.Throws<ArgumentException>(() => new Box { Items = new List<int> { 1, 2, 3 } }.CheckEqual(new Box { Items = new List<int> { 1, 2 } }));
#pragma warning restore 618
      // The exception message names the differing property, and the inner message names its type:
      // Int32 for Size, List`1 for Items.
      Assert.Equal("Size", mismatch.Message);
      Assert.Equal("Int32", mismatch.InnerException.Message);
      Assert.Equal("Items", shorter.Message);
      Assert.Equal("List`1", shorter.InnerException.Message);

      Assert.Equal(3, "abc".IfNotNull(s => s.Length));
      // A null receiver yields the result type's default, 0 here.
      Assert.Equal(0, ((string)null).IfNotNull(s => s.Length));
      string text = "abc";
      Assert.Null(text.NullIf(text));
      Assert.Same(text, text.NullIf("other"));
      Assert.Null(((object)null).ToStringSafe());
      Assert.Equal("5", 5.ToStringSafe());

      Assert.True(StaticComparer.Compare("a", "a"));
      Assert.True(StaticComparer.Compare<string>(null, null));
      Assert.False(StaticComparer.Compare("a", null));
      var people = new List<Person> { new Person { Name = "a" }, null };
      // Nulls at the same index match, and Person elements match by Name. A null against a Person,
      // a shorter list or a null list all compare unequal.
      Assert.True(StaticComparer.CompareLists(people, new List<Person> { new Person { Name = "a" }, null }));
      Assert.False(StaticComparer.CompareLists(people, new List<Person> { new Person { Name = "b" }, null }));
      Assert.False(StaticComparer.CompareLists(people, new List<Person> { new Person { Name = "a" }, new Person() }));
      Assert.False(StaticComparer.CompareLists(people, new List<Person>()));
      Assert.False(StaticComparer.CompareLists(people, null));
    }

    [Fact]
    public void XmlAndTextParse()
    {
      var doc = new XPathDocument(new StringReader("<r><i k='a'>1</i><i k='b'>2</i></r>"));
      Assert.Equal(new[] { 1, 2 }, doc.ParseToList("/r/i", node => node.ValueAsInt));
      // The value selector comes before the key selector, so the k attribute becomes the key.
      Dictionary<string, string> byKey = doc.ParseToDictionary("/r/i", node => node.Value, node => node.GetAttribute("k", ""));
      Assert.Equal("2", byKey["b"]);

      XElement element = XElement.Parse("<i n='5' d='1.5' s='x' e='' />");
      Assert.Equal(5, element.Attribute("n").ConvertToInt32());
      // An empty attribute and a missing one, where the receiver is null, both give null.
      Assert.Null(element.Attribute("e").ConvertToInt32());
      Assert.Null(element.Attribute("none").ConvertToInt32());
      Assert.Equal(1.5, element.Attribute("d").ConvertToDouble());
      Assert.Equal("x", element.Attribute("s").ConvertToString());
      Assert.Null(element.Attribute("none").ConvertToString());

      // Non-numeric text throws FormatException instead of returning null.
      Assert.Throws<FormatException>(() => NullableParser.ParseInt("x"));
      Assert.Equal(new DateTime(2010, 5, 3), NullableParser.ParseDate("2010-5-3"));
      Assert.Equal(new DateTime(2010, 5, 3), NullableParser.ParseDate("03.05.2010", "dd.MM.yyyy"));
      Assert.Null(NullableParser.ParseDate(null));
      // Only a bool is converted. DBNull gives the supplied default or null, and an int gives
      // null.
      Assert.True(NullableParser.FromDbBit(true));
      Assert.Null(NullableParser.FromDbBit(DBNull.Value));
      Assert.Null(NullableParser.FromDbBit(1));
      Assert.True(NullableParser.FromDbBit(DBNull.Value, true));
    }

    [Fact]
    public void Base64EncodesAndDecodes()
    {
      Assert.Equal("6Q==", Base64Utils.Encode("\u00e9"));
      Assert.Equal("w6k=", Base64Utils.Encode("\u00e9", Encoding.UTF8));
      Assert.Equal("AQI=", Base64Utils.Encode(new byte[] { 1, 2 }));
      // Decode accepts input without its trailing padding.
      Assert.Equal("\u00e9", Base64Utils.Decode("6Q"));
      Assert.Equal("\u00e9", Base64Utils.Decode(new byte[] { 0xE9 }));
      Assert.Equal(new byte[] { 1, 2 }, Base64Utils.Decode("AQI", true));
      // With false, Decode returns null for this input.
      Assert.Null(Base64Utils.Decode("AQI", false));
      // Pads to a multiple of 4: 6 characters get "==" to reach 8, and 4 stay as they are.
      Assert.Equal("abcdef==", Base64Utils.PadX4("abcdef"));
      Assert.Equal("abcd", Base64Utils.PadX4("abcd"));
      Assert.Equal("\u00e9", Base64Utils.GetString(Base64Utils.GetBytes("\u00e9")));
    }

    [Fact]
    public void DatesFormatAndChange()
    {
      var date = new DateTime(2010, 5, 1, 13, 45, 30, 250);
      Assert.Equal("05/01/2010 01:45:30 PM", date.ToFormatString(DateTimeSettings.DefaultDateTimeFormat));
      Assert.Equal("05/01/2010", date.ToFormatString(DateTimeSettings.DataStorageInputDateFormat));
      Assert.Equal("2010-05-01T13:45:30", date.ToSqlString());
      // Drops the 250 ms and keeps the rest.
      Assert.Equal(new DateTime(2010, 5, 1, 13, 45, 30), date.ResetMilliseconds());
      // Takes the date from the first value and the time of day from the second.
      Assert.Equal(new DateTime(2011, 1, 2, 13, 45, 30), DateTimeExtensions.SetTime(new DateTime(2011, 1, 2, 8, 0, 0), date));
      Assert.Equal(0, DateTime.UtcNow.GetGMTOffset());
    }

    [Fact]
    public void BooleansAndDirectories()
    {
      Assert.Equal("true", true.ToJsonValue());
      Assert.Equal("false", false.ToJsonValue());

      string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "inner");
      DirectoryExtensions.CreateDirectoryIfNotExists(directory);
      // A second call on an existing directory must not throw, and the first creates the missing
      // parent as well.
      DirectoryExtensions.CreateDirectoryIfNotExists(directory);
      Assert.True(Directory.Exists(directory));
      // Deletes the GUID-named parent recursively, which removes "inner" too.
      Directory.Delete(Path.GetDirectoryName(directory), true);
    }
  }
}
