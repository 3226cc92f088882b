/*
 * Unit tests for a set of general helpers: array add and remove, a comparer that sorts by named
 * properties, value conversion with fallbacks, string and format checks, file reading and path
 * joining, reflection by name, and XML reading. Each test calls the helpers directly and pins down
 * their edge behaviour, such as null input, fallback values and which exceptions they throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Lantadex.Common;
using Lantadex.Common.Collections;
using Lantadex.Common.Comparers;
using Lantadex.Common.IO;
using Lantadex.Common.Reflection;
using Lantadex.Common.Strings;
using Lantadex.Common.Validators;
using Lantadex.Common.Xml;
using Xunit;

public class CommonTests
{
    /// <summary>
    /// Its properties are reached by name in the reflection and comparer tests; Friend gives a
    /// nested path for the dotted-property case.
    /// </summary>
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public Person Friend { get; set; }
    }

    [Fact]
    public void ArrayUtilsAddsAndRemovesItems()
    {
        string[] source = { "a", "b", "c" };
        Assert.Equal(new[] { "a", "c" }, (string[])ArrayUtils.RemoveItem(source, 1));
        Assert.Equal(new[] { "a", "b", "c", "d" }, (string[])ArrayUtils.AddItem(source, "d"));
        // The source still has three items, so both helpers return new arrays rather than changing
        // the one they are given.
        Assert.Equal(3, source.Length);
    }

    [Fact]
    public void PropertyComparerSortsByLevelsWithTiesBrokenByTheNext()
    {
        Person[] people =
        {
            new Person { Name = "Ann", Age = 30 }, new Person { Name = "Bob", Age = 20 }, new Person { Name = "Cid", Age = 30 }
        };
        // Age ascending comes first and Name descending breaks ties: the 20-year-old sorts first,
        // then of the two aged 30 the later name comes before the earlier.
        var comparer = new PropertyComparer(new List<SortClass>
        {
            new SortClass("Age", SortDirection.Ascending), new SortClass("Name", SortDirection.Descending)
        });
        Array.Sort(people, comparer);
        Assert.Equal(new[] { "Bob", "Cid", "Ann" }, Array.ConvertAll(people, p => p.Name));

        Array.Sort(people, new PropertyComparer("Age", SortDirection.Descending));
        Assert.Equal(20, people[2].Age);
        // A comparer built with no sort levels reports two people of different ages as equal.
        Assert.Equal(0, new PropertyComparer().Compare(people[0], people[2]));
    }

    [Fact]
    public void ConvertsValuesWithTheirDefaults()
    {
        // ToInt32 takes two fallbacks: the first for null input, the second for text that does not
        // parse.
        Assert.Equal(12, Lantadex.Common.Convert.ToInt32("12", -1, -2));
        Assert.Equal(-1, Lantadex.Common.Convert.ToInt32(null, -1, -2));
        Assert.Equal(-2, Lantadex.Common.Convert.ToInt32("abc", -1, -2));
        Assert.Equal(new[] { 1, 2 }, Lantadex.Common.Convert.ToInt32Array(new object[] { "1", 2L }));
        Assert.Equal(new[] { "3" }, (string[])Lantadex.Common.Convert.ChangeArrayType(new[] { 3 }, typeof(string)));
        // The array form has no fallback and throws FormatException on text that does not parse.
        Assert.Throws<FormatException>(() => Lantadex.Common.Convert.ToInt32Array(new[] { "x" }));
        // Upper-case YES reads as true, but '1' reads as false.
        Assert.True(Lantadex.Common.Convert.ToBoolean("YES"));
        Assert.False(Lantadex.Common.Convert.ToBoolean("1"));
    }

    [Fact]
    public void ChecksAndFormatsText()
    {
        Assert.True(Logic.IsIn("b", "a", "b"));
        // The check is case-sensitive: 'B' is not found among 'a' and 'b'.
        Assert.False(Logic.IsIn("B", "a", "b"));
        Assert.Null(StringUtils.Trim(null));
        Assert.Equal("x", StringUtils.Trim(" x "));
        Assert.Equal("a,b,c", StringUtils.FlattenArray(new[] { "a", "b", "c" }, ","));
        Assert.Equal("1-2", StringUtils.FlattenArray(new[] { 1, 2 }, "-"));
        Assert.True(StringValidator.IsEmpty("  "));
        Assert.True(StringValidator.DoesStringContainDigits("ab3"));
        Assert.False(StringValidator.DoesStringContainDigits("abc"));
        Assert.True(EmailValidator.IsValidFormat("first.last@example.com"));
        // A bracketed numeric domain passes; a domain with no dot and one ending in a six-letter
        // top-level part both fail.
        Assert.True(EmailValidator.IsValidFormat("me@[10.0.0.1]"));
        Assert.False(EmailValidator.IsValidFormat("me@example"));
        Assert.False(EmailValidator.IsValidFormat("me@example.museum"));
    }

    [Fact]
    public void ReadsFilesAndJoinsPaths()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "hello");
        Assert.Equal("hello", TextFileUtils.ReadText(new FileInfo(file)));
        File.Delete(file);
        Assert.Equal(Path.Combine("a", "b", "c"), Paths.Combine("a", "b", "c"));
        // A rooted later part discards the parts before it, as Path.Combine does; with no parts
        // the result is an empty string.
        Assert.Equal("/c", Paths.Combine("a", "/c"));
        Assert.Equal("", Paths.Combine());
        Assert.True(Directory.Exists(Paths.ApplicationDirectory));
    }

    [Fact]
    public void ClassUtilsReflectsOnTypes()
    {
        Assert.True(ClassUtils.IsBasicType(typeof(decimal)));
        Assert.False(ClassUtils.IsBasicType(typeof(Person)));
        // Static methods and constructors are found from a type name string and an argument array.
        Assert.Equal(true, ClassUtils.InvokeStaticMethod("System.String", "IsNullOrEmpty", new object[] { "" }));
        Assert.Equal("ab", ClassUtils.CreateObject("System.Text.StringBuilder", new object[] { "ab" }).ToString());

        var person = new Person { Friend = new Person() };
        // The dotted path walks Friend and then sets Age, turning the string '5' into an int.
        ClassUtils.SetNestedProperty(person, "Friend.Age", "5");
        ClassUtils.SetNestedProperty(person, "Name", "Ann");
        Assert.Equal(5, person.Friend.Age);
        Assert.Equal("Ann", ClassUtils.GetProperty(person, "Name", true));
        // With the third argument true a missing property yields null; with false it throws
        // NullReferenceException. A missing property at the end of a nested path throws
        // ApplicationException.
        Assert.Null(ClassUtils.GetProperty(person, "Missing", true));
        Assert.Throws<NullReferenceException>(() => ClassUtils.GetProperty(person, "Missing", false));
        Assert.Throws<ApplicationException>(() => ClassUtils.SetNestedProperty(person, "Friend.Missing", "1"));
    }

    [Fact]
    public void XmlUtilsReadsAttributesAndNestedParameters()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<e id='7'><inner><parameters><a>1</a><b><c>2</c><d>3</d></b></parameters></inner><v>x</v></e>");
        XmlElement e = doc.DocumentElement;
        Assert.Equal("7", XmlUtils.GetAttribute(e, "id"));
        Assert.Null(XmlUtils.GetAttribute(e, "none"));

        // Parameters are read from the nested parameters element and flattened by path: leaf a
        // keeps its name, while b's children become b.c and b.d. An element with no parameters
        // gives an empty dictionary.
        IDictionary parameters = XmlUtils.GetParametersFromXml(e);
        Assert.Equal(3, parameters.Count);
        Assert.Equal("1", parameters["a"]);
        Assert.Equal("2", parameters["b.c"]);
        Assert.Equal("3", parameters["b.d"]);
        Assert.Empty(XmlUtils.GetParametersFromXml((XmlElement)e["v"]));

        // getValue reads a child's text and gives null when the child is absent; getNodeByTagName
        // finds a descendant several levels down.
        Assert.Equal("x", XmlUtils.getValue(e, "v"));
        Assert.Null(XmlUtils.getValue(e, "none"));
        Assert.Equal("c", XmlUtils.getNodeByTagName(e, "c").Name);
    }
}
