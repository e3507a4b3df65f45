/*
 * Walks through the library from start to finish. It recreates a people table and a count_older
 * procedure, inserts three rows with parameters, and prints them through a typed row class. It
 * then calls the procedure for its output parameter and return value, and validates and serializes
 * the first person read.
 */
using System;
using System.Data;
using Evrano.Common.Data;
using Evrano.Common.Data.Validation;
using Evrano.Common.FluentSql;

namespace Evrano.Common.Example
{
  public class Person : EntityBase<Person>
  {
    public string Name { get; set; }
    public string Age { get; set; }

    public override void Validate(ValidationVisitor validator)
    {
      validator.AppendError(ValidateInt(Age, null));
    }
  }

  public class PersonRow : DataReaderRow
  {
    public string Name { get { return Get<string>("name"); } }
    public int Age { get { return Get<int>("age"); } }
  }

  public static class Program
  {
    private static FluentSqlCommand Sql(string query)
    {
      return new FluentSqlCommand().WithDefaultConnection().Unsafe().Query(query);
    }

    public static void Main()
    {
      Sql("DROP TABLE IF EXISTS people; CREATE TABLE people (name NVARCHAR(50), age INT)").ExecNonQuery();
      Sql("CREATE PROCEDURE count_older @age int, @count int OUTPUT AS " +
          "SET @count = (SELECT count(*) FROM people WHERE age > @age); RETURN @count * 10").ExecNonQuery();

      foreach (var person in new[] { Tuple.Create("Ann", 34), Tuple.Create("Bob", 27), Tuple.Create("Cid", 41) })
        Sql("INSERT INTO people (name, age) VALUES (@name, @age)").AddParam("@name", person.Item1).AddParam("@age", person.Item2).ExecNonQuery();

      Person first = null;
      Sql("SELECT name, age FROM people ORDER BY name").ExecReader<PersonRow>(row =>
      {
        Console.WriteLine("{0} is {1}", row.Name, row.Age);
        // Rows arrive ordered by name, so ?? keeps only the first one, Ann. Person holds Age as
        // text, hence the ToString.
        first = first ?? new Person { Name = row.Name, Age = row.Age.ToString() };
      });

      FluentSqlCommand older = new FluentSqlCommand().WithDefaultConnection().Unsafe().Proc("count_older")
        .AddParam("@age", 30).AddOutParam("@count", SqlDbType.Int).WithReturnValue();
      older.ExecNonQuery();
      // With Ann 34, Bob 27 and Cid 41 stored, two people are over 30, so @count comes back as 2
      // and the return value as 2 * 10 = 20.
      Console.WriteLine("Older than 30: {0}; the procedure returned {1}", older.GetParamValue("@count"), older.Result<int>());

      first.Validate();
      Console.WriteLine(first.Serialize());
    }
  }
}
